/*
 * Reports order fills to the plugin host as ExecutionData, once as a history batch and then for
 * each new fill. SendHistoryAsync queues work through the client's BeginInvoke, walks every
 * order's fills while skipping compound market orders, and ends with EndExecutionHistory.
 * SubscribeToUpdates routes OrderFilled to OnExecution, which builds the same record for a single
 * fill.
 */
using GF.Api;
using GF.Api.Orders;
using GF.Api.Values.Orders;
using InteractiveData.eSignalDesktop.Trading;

namespace eSignal.Desktop.Trading.WelveNia
{
    internal class ExecutionController : BaseController
    {
        public ExecutionController(IPluginHost pluginHost, IGFClient gfClient)
            : base(pluginHost, gfClient)
        { }

        public override void SendHistoryAsync()
        {
            m_gfClient.Threading.BeginInvoke(
                () =>
                {
                    if (!m_gfClient.Connection.Aggregate.IsConnected)
                        return;

                    foreach (var order in m_gfClient.Orders.Get())
                    {
                        // Compound market orders contribute no executions to the history;
                        // OnExecution makes no such check on live fills.
                        if (order.Type != GF.Api.Values.Orders.OrderType.CompoundMarketOrder)
                        {
                            foreach (var fill in order.Fills)
                            {
                                // The execution ID is the fill's numeric ID as text, and the order
                                // ID is the parent order's. Buy is true for Buy and BuyCover and
                                // false for Sell and SellShort.
                                var executionData = new ExecutionData(fill.ID.Value.ToString(), fill.Contract.Symbol)
                                                    {
                                                        Account = order.Account.Spec,
                                                        Quantity = fill.Quantity,
                                                        Order = order.ID.Value.ToString(),
                                                        Exchange = fill.Contract.Exchange.Name,
                                                        Price = fill.Price,
                                                        Buy = order.Side == OrderSide.Buy || order.Side == OrderSide.BuyCover,
                                                        Time = fill.Timestamp.ToUniversalTime()
                                                    };
                                m_pluginHost.SendExecution(executionData);
                            }
                        }
                    }

                    // This is reached only when connected; the early return above skips both the
                    // end marker and the message.
                    m_pluginHost.EndExecutionHistory();

                    m_pluginHost.SendMessage("Executions information received");
                });
        }

        public override void SubscribeToUpdates()
        {
            m_gfClient.Orders.OrderFilled += OnExecution;
        }

        /// <summary>
        /// Live fills have their timestamp converted to UTC, as history fills do.
        /// </summary>
        void OnExecution(IGFClient client, OrderFilledEventArgs e)
        {
            var order = e.Order;
            var fill = e.Fill;

            // Built field for field like the history record, so a fill reads the same whichever
            // path delivers it.
            var executionData =
                new ExecutionData(fill.ID.Value.ToString(), fill.Contract.Symbol)
                {
                    Account = order.Account.Spec,
                    Quantity = fill.Quantity,
                    Order = order.ID.Value.ToString(),
                    Exchange = fill.Contract.Exchange.Name,
                    Price = fill.Price,
                    Buy = order.Side == OrderSide.Buy || order.Side == OrderSide.BuyCover,
                    Time = fill.Timestamp.ToUniversalTime()
                };
            m_pluginHost.SendExecution(executionData);
        }
    }
}
