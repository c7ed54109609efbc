// Small working replacement of the broker's client library: the interfaces, values and event
// arguments that the plug-in names, each with the members it calls.
using System;
using System.Collections.Generic;
using System.Linq;
using GF.Api.Accounts;
using GF.Api.Contracts;
using GF.Api.Currencies;
using GF.Api.Orders.Fills;
using GF.Api.Values.Orders;

namespace GF.Api.Values.Orders
{
    public enum OrderType { Market, Limit, Stop, StopLimit, TrailingStop, FutureSpreadMarket, CompoundMarketOrder, CompoundSpreadCreationOrder }

    public enum OrderSide { Buy, Sell, SellShort, BuyCover }

    public enum OrderState { None, Sent, Accepted, Held, Suspended, Working, Completed, Cancelled, Rejected, Unknown }

    public enum OrderFlags { Normal, GoodTillCancel, FillOrKill, ImmediateOrCancel }

    public enum CommandState { Confirmed, Rejected }

    public enum CommandType { Replace }

    public enum SubmissionType { Unspecified }
}

namespace GF.Api.Currencies
{
    public interface ICurrency
    {
        string Name { get; }
        bool IsDefault { get; }
        double CurrentPrice { get; }
    }

    public class Currency : ICurrency
    {
        public string Name { get; set; }
        public bool IsDefault { get; set; }
        public double CurrentPrice { get; set; }
    }
}

namespace GF.Api.Contracts
{
    public interface IContract
    {
        int ID { get; }
        string Symbol { get; }
        Exchange Exchange { get; }
        bool IsFuture { get; }
        bool IsOption { get; }
    }

    public class Contract : IContract
    {
        public int ID { get; set; }
        public string Symbol { get; set; }
        public Exchange Exchange { get; set; }
        public bool IsFuture { get; set; }
        public bool IsOption { get; set; }
    }

    public class Exchange
    {
        public string Name { get; set; }
    }
}

namespace GF.Api.Accounts
{
    public interface IAccount
    {
        int ID { get; }
        string Spec { get; }
        Balance TotalBalance { get; }
        ClearingHouse ClearingHouse { get; }
        Dictionary<IContract, AvgPosition> AvgPositions { get; }
    }

    public class Account : IAccount
    {
        public int ID { get; set; }
        public string Spec { get; set; }
        public Balance TotalBalance { get; set; }
        public ClearingHouse ClearingHouse { get; set; }
        public Dictionary<IContract, AvgPosition> AvgPositions { get; } = new Dictionary<IContract, AvgPosition>();
    }

    public class Balance
    {
        public ICurrency Currency { get; set; }
        public double Cash { get; set; }
        public double FutPnL { get; set; }
        public double OptPnL { get; set; }
        public double InitialMargin { get; set; }
        public double MaintenanceMargin { get; set; }
        public double NetLiquidatingValue { get; set; }
    }

    public class ClearingHouse
    {
        public string Name { get; set; }
    }

    public class AvgPosition
    {
        public NetPosition Net { get; } = new NetPosition();
        public double Gain { get; set; }
        public double NetGain { get; set; }
        public double OTE { get; set; }
        public double SettlePnL { get; set; }
        public double CurrencyInitialMargin { get; set; }
        public double MaintenanceMargin { get; set; }
        public double OpenCommissions { get; set; }
        public double RealizedCommissions { get; set; }
        public double CutOff { get; set; }
    }

    public class NetPosition
    {
        public int Volume { get; set; }
        public double Price { get; set; }
    }

    public class AccountEventArgs
    {
        public IAccount Account { get; set; }
    }
}

namespace GF.Api.Orders.Fills
{
    public class Fill
    {
        public FillID ID { get; set; }
        public IContract Contract { get; set; }
        public int Quantity { get; set; }
        public double Price { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class FillID
    {
        public int Value { get; set; }
    }

    public class FillList : List<Fill>
    {
        public int TotalQuantity => this.Sum(x => x.Quantity);

        public double AvgPrice => TotalQuantity == 0 ? 0 : this.Sum(x => x.Price * x.Quantity) / TotalQuantity;
    }
}

namespace GF.Api.Orders
{
    public class OrderID
    {
        public int Value { get; private set; }

        public static OrderID Create(int value) => new OrderID { Value = value };

        public override string ToString() => Value.ToString();
    }

    public interface IOrder
    {
        OrderID ID { get; }
        IAccount Account { get; }
        IContract Contract { get; }
        OrderSide Side { get; }
        OrderType Type { get; }
        OrderState CurrentState { get; }
        OrderFlags Flags { get; }
        int Quantity { get; }
        double? Price { get; }
        double? Price2 { get; }
        string Comments { get; }
        DateTime Timestamp { get; }
        FillList Fills { get; }
        CustomCompound CustomCompound { get; }
    }

    public class Order : IOrder
    {
        public OrderID ID { get; set; }
        public IAccount Account { get; set; }
        public IContract Contract { get; set; }
        public OrderSide Side { get; set; }
        public OrderType Type { get; set; }
        public OrderState CurrentState { get; set; }
        public OrderFlags Flags { get; set; }
        public int Quantity { get; set; }
        public double? Price { get; set; }
        public double? Price2 { get; set; }
        public string Comments { get; set; }
        public DateTime Timestamp { get; set; }
        public FillList Fills { get; set; } = new FillList();
        public CustomCompound CustomCompound { get; set; }
    }

    public class CustomCompound
    {
        public List<Leg> Legs { get; set; }
    }

    public class Leg
    {
        public IContract Contract { get; set; }
        public OrderSide Side { get; set; }
        public int Quantity { get; set; }
    }

    public class OrderEventArgs
    {
        public IOrder Order { get; set; }
    }

    public class OrderConfirmedEventArgs : OrderEventArgs
    {
    }

    public class OrderStateChangedEventArgs : OrderEventArgs
    {
    }

    public class OrderFilledEventArgs : OrderEventArgs
    {
        public Fill Fill { get; set; }
    }
}

namespace GF.Api.Orders.Commands
{
    public class Command
    {
        public CommandType Type { get; set; }
        public CommandState State { get; set; }
    }

    public class CommandUpdatedEventArgs : GF.Api.Orders.OrderEventArgs
    {
        public Command Command { get; set; }
    }
}

namespace GF.Api.Orders.Drafts.Validation
{
    public class OrderDraftValidationError
    {
        public string Message { get; set; }
    }
}
