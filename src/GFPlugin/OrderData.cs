using InteractiveData.eSignalDesktop.Trading;

namespace eSignal.Desktop.Trading.WelveNia.GFPlugin
{
    /// <summary>
    /// The host's order record with the legs of a compound order. The host creates it to place an
    /// order.
    /// </summary>
    public class OrderData : InteractiveData.eSignalDesktop.Trading.OrderData
    {
        public OrderData(string id, string symbol)
            : base(id, symbol)
        {
        }

        public string[] LegSymbols { get; set; }
        public int[] LegQuantities { get; set; }
        public OrderAction[] LegActions { get; set; }
    }
}
