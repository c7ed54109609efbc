// Plain stand-in of the desktop host's trading API: only the types and members that the plug-in
// calls, with none of the host's own behaviour.
using System;

namespace InteractiveData.eSignalDesktop.Trading
{
    public enum Currency { USD, EUR, GBP, INR, JPY, ZAR, BRL, RUB }

    public enum SymbolType { Stock, Future, Option }

    public enum OrderAction { Buy, Sell, SellShort, BuyCover }

    public enum OrderState { Submitted, PartFilled, Filled, Cancelled, PendingChange }

    public enum OrderExpiry { DAY, GTC, FOK120, IOC }

    public interface IPluginHost
    {
        void SendAccount(AccountData account);
        void EndAccountHistory();
        void SendPosition(PositionData position);
        void EndPositionHistory();
        void SendOrder(OrderData order);
        void EndOrderHistory();
        void SendExecution(ExecutionData execution);
        void EndExecutionHistory();
        void SendMessage(string message);
    }

    public interface IMethodRequest
    {
        void Succeeded(string result);
        void Failed(string reason);
    }

    /// <summary>
    /// Carries the broker's own order type value through the host.
    /// </summary>
    public class OrderType
    {
        public OrderType(object value)
        { Value = value; }

        public object Value { get; }
    }

    public class AccountData
    {
        public AccountData(string spec)
        { Spec = spec; }

        public string Spec { get; }
        public double Balance { get; set; }
        public Currency Currency { get; set; }
        public double CurrencyPrice { get; set; }
        public double InitialMargin { get; set; }
        public double MaintenanceMargin { get; set; }
    }

    public class PositionData
    {
        public PositionData(string id, string symbol)
        { Id = id; Symbol = symbol; }

        public string Id { get; }
        public string Symbol { get; }
        public string Account { get; set; }
        public int Quantity { get; set; }
        public double AveragePrice { get; set; }
        public double RealizedProfitLoss { get; set; }
        public double InitialMargin { get; set; }
        public double MaintenanceMargin { get; set; }
    }

    public class ExecutionData
    {
        public ExecutionData(string id, string symbol)
        { Id = id; Symbol = symbol; }

        public string Id { get; }
        public string Symbol { get; }
        public string Account { get; set; }
        public string Order { get; set; }
        public string Exchange { get; set; }
        public int Quantity { get; set; }
        public double Price { get; set; }
        public bool Buy { get; set; }
        public DateTime Time { get; set; }
    }

    public class OrderData
    {
        public OrderData(string id, string symbol)
        { Id = id; Symbol = symbol; }

        public string Id { get; }
        public string Symbol { get; }
        public string Account { get; set; }
        public OrderAction Action { get; set; }
        public OrderType Type { get; set; }
        public OrderState State { get; set; }
        public string StateText { get; set; }
        public int TotalQuantity { get; set; }
        public int FilledQuantity { get; set; }
        public double AveragePrice { get; set; }
        public OrderExpiry Expiry { get; set; }
        public DateTime Time { get; set; }
        public double? StopPrice { get; set; }
        public double? LimitPrice { get; set; }
    }
}

namespace InteractiveData.eSignalDesktop.Trading.Exceptions
{
    public class Exception : System.Exception
    {
        public Exception(string message)
            : base(message)
        {
        }
    }

    public class DataValidationException : Exception
    {
        public DataValidationException(string message)
            : base(message)
        {
        }
    }
}
