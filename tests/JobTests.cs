/*
 * Runs the plug-in inside a recording Session and checks each job it does for the host. These jobs
 * are replaying account, position, order and execution history on connect, resending records when
 * the broker client reports a change, and answering place, replace and cancel requests. Most tests
 * seed the broker client before Connect, then read the recorded host calls with Sent<T> or
 * AssertHistory. Order ids are the numbers the client gives in sequence, so the first order added
 * or placed is "1".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GF.Api.Orders;
using GF.Api.Orders.Fills;
using GF.Api.Values.Orders;
using InteractiveData.eSignalDesktop.Trading;
using Xunit;
using GFPlugin = eSignal.Desktop.Trading.WelveNia.GFPlugin;
using GfOrderState = GF.Api.Values.Orders.OrderState;
using GfOrderType = GF.Api.Values.Orders.OrderType;
using OrderState = InteractiveData.eSignalDesktop.Trading.OrderState;

namespace Tests
{
    /// <summary>
    /// One test for each job the plug-in does for the host.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void Accounts()
        {
            var s = new Session();
            // B2 joins the A1 that Session seeds, so the history holds two accounts with A1 first.
            s.Client.AddAccount("B2", "EUR", 1.08, 500, "CH2");
            s.Connect();
            s.AssertHistory("SendAccount", 2, "EndAccountHistory", "Accounts information received");
            var b2 = s.Sent<GFPlugin.AccountData>().Last();
            // The currency string "EUR" becomes the Currency enum, while rate, balance and
            // clearing house pass through unchanged.
            Assert.Equal(("B2", Currency.EUR, 1.08, 500.0, "CH2"), (b2.Spec, b2.Currency, b2.CurrencyPrice, b2.Balance, b2.ClearingHouse));
            Assert.Equal(Currency.USD, s.Sent<AccountData>().First().Currency);
            Assert.Equal(new[] { "A1", "B2" }, s.Plugin.Accounts);

            // A balance change and an account-summary change (after a fill) resend the account.
            s.Client.SetCash("B2", 600);
            // SetCash alone is enough to resend B2 with its new balance.
            Assert.Equal(("B2", 600.0), (s.Sent<AccountData>().Last().Spec, s.Sent<AccountData>().Last().Balance));
            s.Place(GfOrderType.Market, 1, OrderExpiry.DAY, null, null);
            s.Client.Fill(1, 1, 10);
            // After the fill, the very last host call resends A1, the account that owns the order,
            // so the account update comes after any other calls the fill causes.
            Assert.Equal("A1", ((AccountData)s.Calls.Last().Data).Spec);
        }

        [Fact]
        public void Positions()
        {
            var s = new Session().Connect();
            s.Place(GfOrderType.Limit, 3, OrderExpiry.DAY, null, 101);
            // Fill takes an order id, a quantity and a price: two of the three lots fill at 100.
            s.Client.Fill(1, 2, 100);
            // Clearing the log before connecting again leaves only the second history batch for
            // AssertHistory to count.
            s.Calls.Clear();
            s.Connect();
            s.AssertHistory("SendPosition", 1, "EndPositionHistory", "Positions information received");
            var position = s.Sent<GFPlugin.PositionData>().Single();
            // The position id is the account followed by the symbol.
            Assert.Equal(("A1ESZ6", "ESZ6", "A1", 2, 100.0), (position.Id, position.Symbol, position.Account, position.Quantity, position.AveragePrice));

            // A position change resends the account's positions.
            s.Calls.Clear();
            s.Client.Fill(1, 1, 103);
            position = s.Sent<GFPlugin.PositionData>().Single();
            // A third lot at 103 gives quantity 3 and average (2 × 100 + 1 × 103) / 3 = 101, and
            // Single shows that only one position record goes out.
            Assert.Equal((3, 101.0), (position.Quantity, position.AveragePrice));
        }

        [Fact]
        public void Orders()
        {
            var s = new Session();
            var account = s.Client.Accounts.Get()[0];
            var es = s.Client.Contracts.Get("ESZ6");
            var nq = s.Client.AddContract("NQZ6", "CME");
            var legs = new List<Leg> { new Leg { Contract = es, Side = OrderSide.Buy, Quantity = 1 }, new Leg { Contract = nq, Side = OrderSide.Sell, Quantity = 2 } };
            s.Client.AddOrder(new Order { Account = account, Contract = es, Type = GfOrderType.CompoundMarketOrder, CustomCompound = new CustomCompound { Legs = legs } });
            s.Client.AddOrder(new Order { Account = account, Contract = es, Type = GfOrderType.CompoundSpreadCreationOrder, Price = 5, Price2 = 6, CustomCompound = new CustomCompound { Legs = legs } });
            s.Connect();
            s.AssertHistory("SendOrder", 1, "EndOrderHistory", "Orders information received");
            // Only the spread creation order (id "2") is sent, so the compound market order is
            // left out of the history.
            var order = s.Sent<GFPlugin.OrderData>().Single();
            // On the spread creation order, Price comes out as the stop price and Price2 as the
            // limit price.
            Assert.Equal(("2", 5.0, 6.0), (order.Id, order.StopPrice.Value, order.LimitPrice.Value));
            // Legs become parallel arrays in leg order, with each side mapped to the matching
            // order action.
            Assert.Equal(new[] { "ESZ6", "NQZ6" }, order.LegSymbols);
            Assert.Equal(new[] { 1, 2 }, order.LegQuantities);
            Assert.Equal(new[] { OrderAction.Buy, OrderAction.Sell }, order.LegActions);
        }

        [Fact]
        public void Executions()
        {
            var s = new Session();
            var account = s.Client.Accounts.Get()[0];
            var es = s.Client.Contracts.Get("ESZ6");
            var time = new DateTime(2026, 12, 1, 9, 30, 0, DateTimeKind.Local);
            // Makes fills that differ only in id, all at 99 and stamped with a local time.
            Fill Fill(int id) => new Fill { ID = new FillID { Value = id }, Contract = es, Quantity = 1, Price = 99, Timestamp = time };
            s.Client.AddOrder(new Order { Account = account, Contract = es, Type = GfOrderType.CompoundMarketOrder, Fills = new FillList { Fill(1) } });
            s.Client.AddOrder(new Order { Account = account, Contract = es, Side = OrderSide.SellShort, Fills = new FillList { Fill(2), Fill(3) } });
            s.Connect();
            // Only the two fills of order 2 count, because the fill on the compound market order
            // is not sent.
            s.AssertHistory("SendExecution", 2, "EndExecutionHistory", "Executions information received");
            var execution = s.Sent<ExecutionData>().First();
            // SellShort is reported as Buy false, the exchange comes from the contract, and the
            // local timestamp is converted to UTC.
            Assert.Equal(("2", "ESZ6", "2", "A1", "CME", false, time.ToUniversalTime()), (execution.Id, execution.Symbol, execution.Order, execution.Account, execution.Exchange, execution.Buy, execution.Time));

            // A live fill goes out with its time in UTC; filled in full, the order is Filled.
            s.Place(GfOrderType.Market, 1, OrderExpiry.DAY, null, null);
            // The placed order gets id 3 after the two seeded orders, and its single lot fills in
            // full.
            s.Client.Fill(3, 1, 100);
            execution = s.Sent<ExecutionData>().Last();
            Assert.Equal(("3", true, DateTimeKind.Utc), (execution.Order, execution.Buy, execution.Time.Kind));
            Assert.Equal(OrderState.Filled, s.Sent<OrderData>().Last().State);
        }

        [Fact]
        public void Place()
        {
            var s = new Session().Connect();
            Assert.Equal("Succeeded 1", s.Place(GfOrderType.StopLimit, 2, OrderExpiry.GTC, 98, 99));
            var order = s.Sent<OrderData>().Single();
            // A new order with no fills is reported as PartFilled, and its action comes back as
            // Buy although the request sets none.
            Assert.Equal(("1", "A1", OrderAction.Buy, OrderState.PartFilled, OrderExpiry.GTC, 2), (order.Id, order.Account, order.Action, order.State, order.Expiry, order.TotalQuantity));
            // Casting the host order type's Value back recovers the broker type StopLimit.
            Assert.Equal((GfOrderType.StopLimit, 98.0, 99.0), ((GfOrderType)order.Type.Value, order.StopPrice.Value, order.LimitPrice.Value));

            // An account or symbol that the broker doesn't know fails the request.
            Assert.Equal("Failed Account 'Z9' is unknown.", s.Place(GfOrderType.Market, 1, OrderExpiry.DAY, null, null, account: "Z9"));
            // NQZ6 is unknown here because this session seeds only ESZ6.
            Assert.Equal("Failed Symbol 'NQZ6' is unknown.", s.Place(GfOrderType.Market, 1, OrderExpiry.DAY, null, null, symbol: "NQZ6"));
        }

        [Fact]
        public void Replace()
        {
            var s = new Session().Connect();
            s.Place(GfOrderType.Limit, 1, OrderExpiry.DAY, null, 100);
            // Replace keeps the order id and returns it as the result.
            Assert.Equal("Succeeded 1", s.Replace("1", GfOrderType.Limit, 2, OrderExpiry.GTC, null, 101));
            var order = s.Sent<OrderData>().Last();
            Assert.Equal((2, OrderExpiry.GTC, 101.0), (order.TotalQuantity, order.Expiry, order.LimitPrice.Value));
        }

        [Fact]
        public void Cancel()
        {
            var s = new Session().Connect();
            s.Place(GfOrderType.Limit, 1, OrderExpiry.DAY, null, 100);
            Assert.Equal("Succeeded 1", s.Cancel("1"));
            // The host sees the cancel as a resent order in the Cancelled state.
            Assert.Equal(OrderState.Cancelled, s.Sent<OrderData>().Last().State);
        }
    }
}
