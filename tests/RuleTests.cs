/*
 * Checks the rules the jobs rest on. These are requests failing once the connection is gone,
 * refusal of unknown or finished orders, time-in-force and other build errors, and validation
 * messages. They also cover skipping accounts in unmapped currencies and mapping broker order
 * states and flags to host states and expiries. Each failure is read back as the "Failed " plus
 * reason string that Session builds.
 */
using System.Collections.Generic;
using System.Linq;
using GF.Api.Orders;
using GF.Api.Values.Orders;
using InteractiveData.eSignalDesktop.Trading;
using Xunit;
using GfOrderState = GF.Api.Values.Orders.OrderState;
using GfOrderType = GF.Api.Values.Orders.OrderType;
using OrderState = InteractiveData.eSignalDesktop.Trading.OrderState;

namespace Tests
{
    /// <summary>
    /// The rules, error paths and mappings that the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void NotConnected()
        {
            // The connection drops inside login, so no history at all reaches the host.
            var s = new Session(dropAtLogin: true).Connect();
            Assert.Empty(s.Calls);
            Assert.Equal("Failed Connection lost", s.Place(GfOrderType.Market, 1, OrderExpiry.DAY, null, null));
            Assert.Equal("Failed Connection lost", s.Replace("1", GfOrderType.Market, 1, OrderExpiry.DAY, null, null));
            Assert.Equal("Failed Connection lost", s.Cancel("1"));
        }

        [Fact]
        public void NonNumericAndUnknownIds()
        {
            var s = new Session().Connect();
            // A non-numeric id and a numeric id with no order behind it get the same message.
            foreach (var id in new[] { "x", "9" })
            {
                Assert.Equal($"Failed Order id '{id}' is unknown.", s.Replace(id, GfOrderType.Market, 1, OrderExpiry.DAY, null, null));
                Assert.Equal($"Failed Order id '{id}' is unknown.", s.Cancel(id));
            }
        }

        [Fact]
        public void CancelOfFinalOrder()
        {
            var s = new Session().Connect();
            foreach (var state in new[] { GfOrderState.Completed, GfOrderState.Cancelled, GfOrderState.Rejected })
            {
                // These orders carry only a state, yet the cancel still fails and names the broker
                // state in its message.
                var order = s.Client.AddOrder(new Order { CurrentState = state });
                Assert.Equal($"Failed Order '{order.ID}' already in state: {state}", s.Cancel(order.ID.ToString()));
            }
        }

        [Fact]
        public void BadTimeInForceAndOtherBuildErrors()
        {
            var s = new Session().Connect();
            // Stop with IOC on place and StopLimit with FOK120 on replace are both refused with
            // the same message.
            Assert.Equal("Failed Invalid TiF for this kind of order", s.Place(GfOrderType.Stop, 1, OrderExpiry.IOC, 98, null));
            s.Place(GfOrderType.Limit, 1, OrderExpiry.DAY, null, 100);
            Assert.Equal("Failed Invalid TiF for this kind of order", s.Replace("1", GfOrderType.StopLimit, 1, OrderExpiry.FOK120, 98, 99));

            // Any other build error passes its own message on.
            Assert.StartsWith("Failed A Limit order needs its prices", s.Place(GfOrderType.Limit, 1, OrderExpiry.DAY, null, null));
            // StartsWith is used because these messages go on past the shown prefix.
            Assert.StartsWith("Failed A StopLimit order needs its prices", s.Replace("1", GfOrderType.StopLimit, 1, OrderExpiry.DAY, 98, null));
        }

        [Fact]
        public void ValidationErrors()
        {
            var s = new Session().Connect();
            // With quantity 0 and price -1, the request reports only the first error.
            Assert.Equal("Failed Quantity must be at least 1", s.Place(GfOrderType.Limit, 0, OrderExpiry.DAY, null, -1));
            // The host message lists every error after a fixed prefix, each followed by a
            // semicolon.
            Assert.Equal("ERROR. Attempt to place the order failed:  Quantity must be at least 1; Price must be above 0;", s.Calls.Last().Data);
            s.Place(GfOrderType.Limit, 1, OrderExpiry.DAY, null, 100);
            Assert.Equal("Failed Quantity must be at least 1", s.Replace("1", GfOrderType.Limit, 0, OrderExpiry.DAY, null, -1));
            // For a modify, the host message also names the order id.
            Assert.Equal("ERROR. Attempt to modify the order 1 failed:  Quantity must be at least 1; Price must be above 0;", s.Calls.Last().Data);
        }

        [Fact]
        public void ReplaceRejected()
        {
            var s = new Session().Connect();
            s.Place(GfOrderType.Market, 1, OrderExpiry.DAY, null, null);
            s.Client.Fill(1, 1, 100);
            // The order is already filled in full, so the change is turned down with the reason
            // Rejected.
            Assert.Equal("Failed Rejected", s.Replace("1", GfOrderType.Market, 2, OrderExpiry.DAY, null, null));
        }

        [Fact]
        public void UnmappedCurrency()
        {
            var s = new Session();
            // C3 in CHF is added before B2, which shows the batch carries on past the skipped
            // account.
            s.Client.AddAccount("C3", "CHF", 0.9, 100, "CH1");
            s.Client.AddAccount("B2", "EUR", 1.08, 500, "CH2");
            s.Connect();
            // That account is left out and told of; the rest of the batch is still sent.
            s.AssertHistory("SendAccount", 2, "EndAccountHistory", "Accounts information received");
            // The CHF account is left out while A1 and B2 keep their order.
            Assert.Equal(new[] { "A1", "B2" }, s.Sent<AccountData>().Select(x => x.Spec));
            // Contains checks only that the message was sent, not where it falls among the calls.
            Assert.Contains((nameof(s.SendMessage), (object)"Unsupported currency: CHF"), s.Calls);
        }

        [Fact]
        public void OrderStateAndExpiryMappings()
        {
            var s = new Session();
            // None, Rejected and Unknown all map to PendingChange, and Working maps to PartFilled.
            var states = new Dictionary<GfOrderState, OrderState>
                         {
                             [GfOrderState.Sent] = OrderState.Submitted,
                             [GfOrderState.Accepted] = OrderState.Submitted,
                             [GfOrderState.Held] = OrderState.Submitted,
                             [GfOrderState.Suspended] = OrderState.Submitted,
                             [GfOrderState.Working] = OrderState.PartFilled,
                             [GfOrderState.None] = OrderState.PendingChange,
                             [GfOrderState.Rejected] = OrderState.PendingChange,
                             [GfOrderState.Unknown] = OrderState.PendingChange,
                             [GfOrderState.Cancelled] = OrderState.Cancelled,
                             [GfOrderState.Completed] = OrderState.Filled
                         };
            var expiries = new Dictionary<OrderFlags, OrderExpiry>
                           {
                               [OrderFlags.Normal] = OrderExpiry.DAY,
                               [OrderFlags.GoodTillCancel] = OrderExpiry.GTC,
                               [OrderFlags.FillOrKill] = OrderExpiry.FOK120,
                               [OrderFlags.ImmediateOrCancel] = OrderExpiry.IOC
                           };
            var account = s.Client.Accounts.Get()[0];
            var contract = s.Client.Contracts.Get("ESZ6");
            foreach (var state in states.Keys)
                s.Client.AddOrder(new Order { Account = account, Contract = contract, CurrentState = state });
            // These orders keep the default state, so only their expiry is checked.
            foreach (var flags in expiries.Keys)
                s.Client.AddOrder(new Order { Account = account, Contract = contract, Flags = flags });
            s.Connect();
            var orders = s.Sent<OrderData>().ToList();
            // The check relies on orders being sent in the order they were added and on each
            // dictionary enumerating in insertion order, so the first states.Count orders are the
            // state cases.
            Assert.Equal(states.Values, orders.Take(states.Count).Select(x => x.State));
            Assert.Equal(expiries.Values, orders.Skip(states.Count).Select(x => x.Expiry));
        }
    }
}
