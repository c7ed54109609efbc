// The host's part: creates the broker client and the plug-in, then reads host and broker commands
// from standard input, one a line, and prints each call the plug-in makes to the host.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using GF.Api;
using InteractiveData.eSignalDesktop.Trading;
using GFPlugin = eSignal.Desktop.Trading.WelveNia.GFPlugin;

var client = new GFClient();
var plugin = new GFPlugin.Plugin(new ConsoleHost(), client);
string line;
// ReadLine returns null at the end of input, so piping a file of commands runs it as a script and
// then exits.
while ((line = Console.ReadLine()) != null)
{
    // RemoveEmptyEntries makes a run of spaces count as one separator.
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // Blank lines and lines whose first word starts with # are skipped without an echo, so a
    // script can carry comment lines.
    if (words.Length == 0 || words[0].StartsWith("#"))
        continue;
    Console.WriteLine("> " + line);
    try
    {
        switch (words[0])
        {
            case "connect":
                plugin.Connect(words[1], words[2]);
                break;
            case "accounts":
                Console.WriteLine(string.Join(" ", plugin.Accounts));
                break;
            case "place":
                // place ACCOUNT SYMBOL ACTION TYPE QUANTITY EXPIRY STOP LIMIT; words[4..] hands
                // Order the last five. For example, "place A1 ESZ5 Buy Limit 2 DAY - 4500" gives a
                // limit order for 2 with no stop price and a 4500 limit. Enum.Parse is
                // case-sensitive here, so names must match exactly, e.g. Buy and Limit.
                var order = Order(null, words[2], words[4..]);
                order.Account = words[1];
                order.Action = Enum.Parse<OrderAction>(words[3]);
                // The call returns nothing, so its outcome shows only as a Succeeded or Failed
                // line printed by ConsoleRequest.
                plugin.PlaceOrderAsync(order, new ConsoleRequest());
                break;
            case "replace":
                // replace ORDERID TYPE QUANTITY EXPIRY STOP LIMIT; the symbol stays null and
                // Account and Action are not set.
                plugin.ReplaceOrderAsync(Order(words[1], null, words[2..]), new ConsoleRequest());
                break;
            case "cancel":
                plugin.CancelOrderAsync(words[1], new ConsoleRequest());
                break;
            case "account":
                // account SPEC CURRENCY RATE CASH CLEARINGHOUSE, e.g. "account A1 EUR 1.08 50000
                // ABC". The client numbers accounts 1, 2, … in the order they are added and raises
                // no event for them.
                client.AddAccount(words[1], words[2], Number(words[3]), Number(words[4]), words[5]);
                break;
            case "contract":
                client.AddContract(words[1], words[2]);
                break;
            case "fill":
                // fill ORDERID QUANTITY PRICE, where ORDERID is the number the client gave the
                // order, counting from 1. Once the fills reach the order's quantity the order
                // becomes Completed, and each fill also moves the account's position.
                client.Fill(int.Parse(words[1]), int.Parse(words[2]), Number(words[3]));
                break;
            case "cash":
                // cash SPEC AMOUNT; the account must already exist, and the client raises
                // BalanceChanged for it.
                client.SetCash(words[1], Number(words[2]));
                break;
            default:
                Console.WriteLine("Unknown command: " + words[0]);
                break;
        }
    }
    catch (Exception ex)
    {
        // A missing word (IndexOutOfRangeException), a bad number (FormatException) or an unknown
        // enum name (ArgumentException) ends only this command; the loop goes on with the next
        // line.
        Console.WriteLine("Error: " + ex.Message);
    }
}

// words: TYPE QUANTITY EXPIRY STOP LIMIT, with - for a price not given.
static GFPlugin.OrderData Order(string id, string symbol, string[] words) =>
    new GFPlugin.OrderData(id, symbol)
    {
        Type = new OrderType(Enum.Parse<GF.Api.Values.Orders.OrderType>(words[0])),
        TotalQuantity = int.Parse(words[1]),
        Expiry = Enum.Parse<OrderExpiry>(words[2]),
        StopPrice = words[3] == "-" ? null : Number(words[3]),
        LimitPrice = words[4] == "-" ? null : Number(words[4])
    };

// With the invariant culture the dot is always the decimal sign, and a comma is read as a
// thousands separator, so "4500,25" becomes 450025.
static double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);

/// <summary>
/// Prints each call on one line: its name, then the data's properties as name=value.
/// </summary>
class ConsoleHost : IPluginHost
{
    public void SendAccount(AccountData account) => Print(nameof(SendAccount), account);
    public void EndAccountHistory() => Print(nameof(EndAccountHistory), null);
    public void SendPosition(PositionData position) => Print(nameof(SendPosition), position);
    public void EndPositionHistory() => Print(nameof(EndPositionHistory), null);
    public void SendOrder(OrderData order) => Print(nameof(SendOrder), order);
    public void EndOrderHistory() => Print(nameof(EndOrderHistory), null);
    public void SendExecution(ExecutionData execution) => Print(nameof(SendExecution), execution);
    public void EndExecutionHistory() => Print(nameof(EndExecutionHistory), null);
    public void SendMessage(string message) => Console.WriteLine("SendMessage " + message);

    /// <summary>
    /// OrderBy on a bool key puts false before true and keeps reflection order within each group,
    /// which is how base-class properties come first.
    /// </summary>
    static void Print(string call, object data)
    {
        // The host's own fields first, then the plug-in's.
        var properties = data?.GetType().GetProperties().OrderBy(p => p.DeclaringType == data.GetType())
                              .Select(p => p.Name + "=" + Format(p.GetValue(data)));
        // With null data, properties is null and only the call name is printed, e.g.
        // "EndOrderHistory".
        Console.WriteLine(string.Join(" ", properties?.Prepend(call) ?? new[] { call }));
    }

    /// <summary>
    /// The order of the cases matters. DateTime is IFormattable, so its case must come first to get
    /// the round-trip "o" form. A string is IEnumerable, so it is excluded in order to print whole
    /// rather than as comma-separated characters. A null prints as "-", the same sign the input
    /// uses for a missing price.
    /// </summary>
    static string Format(object value) => value switch
    {
        null => "-",
        DateTime time => time.ToString("o"),
        OrderType type => type.Value.ToString(),
        IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
        IEnumerable items and not string => string.Join(",", items.Cast<object>()),
        _ => value.ToString()
    };
}

class ConsoleRequest : IMethodRequest
{
    public void Succeeded(string result) => Console.WriteLine("Succeeded " + result);
    public void Failed(string reason) => Console.WriteLine("Failed " + reason);
}
