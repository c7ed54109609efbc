/*
 * Stands in for the host by logging every IPluginHost callback as a (name, data) pair in Calls.
 * Tests filter that log by type with Sent<T> or check it as a history batch with AssertHistory.
 * The constructor seeds the broker client with account A1 and contract ESZ6, then builds the
 * plug-in on this host and client. Place, Replace and Cancel turn a plug-in request into a string
 * through Request: "Succeeded " plus the result, or "Failed " plus the reason.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GF.Api;
using InteractiveData.eSignalDesktop.Trading;
using GFPlugin = eSignal.Desktop.Trading.WelveNia.GFPlugin;
using Xunit;
using GfOrderType = GF.Api.Values.Orders.OrderType;

namespace Tests
{
    /// <summary>
    /// The plug-in joined to the broker client as the example joins it, with account A1 (USD) and
    /// contract ESZ6, and a host that records every call.
    /// </summary>
    class Session : IPluginHost
    {
        public readonly GFClient Client = new GFClient();
        public readonly List<(string Call, object Data)> Calls = new List<(string, object)>();
        public readonly GFPlugin.Plugin Plugin;

        public Session(bool dropAtLogin = false)
        {
            Client.AddAccount("A1", "USD", 1, 1000, "CH1");
            Client.AddContract("ESZ6", "CME");
            // Subscribed before the plug-in, so the connection is lost before the history is sent.
            if (dropAtLogin)
                Client.Connection.Aggregate.LoginCompleted += (c, e) => Client.Connection.Aggregate.IsConnected = false;
            Plugin = new GFPlugin.Plugin(this, Client);
        }

        public Session Connect()
        {
            Plugin.Connect("user", "secret");
            return this;
        }

        /// <summary>
        /// OfType matches by runtime type, so a query for a base type also returns records of
        /// derived types.
        /// </summary>
        public IEnumerable<T> Sent<T>() => Calls.Select(x => x.Data).OfType<T>();

        /// <summary>
        /// Checks that a history batch sends its records, then its end call and its message.
        /// </summary>
        public void AssertHistory(string send, int count, string end, string message)
        {
            // If the end call was never made, the index is -1, no records are counted and the
            // message check reads the first call.
            var index = Calls.FindIndex(x => x.Call == end);
            // Sends anywhere before the end call are counted, so earlier batches also count unless
            // the log was cleared.
            Assert.Equal(count, Calls.Take(index).Count(x => x.Call == send));
            // The message must be the call right after the end call.
            Assert.Equal((nameof(SendMessage), (object)message), Calls[index + 1]);
        }

        public string Place(GfOrderType type, int quantity, OrderExpiry expiry, double? stop, double? limit, string account = "A1", string symbol = "ESZ6")
        {
            var order = Order(null, type, quantity, expiry, stop, limit, symbol);
            // The account is set here because the shared builder takes none, and Replace leaves it
            // unset.
            order.Account = account;
            return Request(r => Plugin.PlaceOrderAsync(order, r));
        }

        public string Replace(string id, GfOrderType type, int quantity, OrderExpiry expiry, double? stop, double? limit) =>
            Request(r => Plugin.ReplaceOrderAsync(Order(id, type, quantity, expiry, stop, limit), r));

        public string Cancel(string id) => Request(r => Plugin.CancelOrderAsync(id, r));

        static GFPlugin.OrderData Order(string id, GfOrderType type, int quantity, OrderExpiry expiry, double? stop, double? limit, string symbol = "ESZ6") =>
            new GFPlugin.OrderData(id, symbol) { Type = new OrderType(type), TotalQuantity = quantity, Expiry = expiry, StopPrice = stop, LimitPrice = limit };

        static string Request(Action<IMethodRequest> call)
        {
            var request = new Request();
            call(request);
            // The result is read as soon as the call returns, so a request completed later leaves
            // it null.
            return request.Result;
        }

        public void SendAccount(AccountData account) => Calls.Add((nameof(SendAccount), account));
        public void EndAccountHistory() => Calls.Add((nameof(EndAccountHistory), null));
        public void SendPosition(PositionData position) => Calls.Add((nameof(SendPosition), position));
        public void EndPositionHistory() => Calls.Add((nameof(EndPositionHistory), null));
        public void SendOrder(OrderData order) => Calls.Add((nameof(SendOrder), order));
        public void EndOrderHistory() => Calls.Add((nameof(EndOrderHistory), null));
        public void SendExecution(ExecutionData execution) => Calls.Add((nameof(SendExecution), execution));
        public void EndExecutionHistory() => Calls.Add((nameof(EndExecutionHistory), null));
        public void SendMessage(string message) => Calls.Add((nameof(SendMessage), message));
    }

    class Request : IMethodRequest
    {
        /// <summary>
        /// Holds the prefixed outcome of whichever of Succeeded or Failed ran last.
        /// </summary>
        public string Result { get; private set; }

        public void Succeeded(string result) => Result = "Succeeded " + result;
        public void Failed(string reason) => Result = "Failed " + reason;
    }
}
