/*
 * Carries order placement, modification and cancellation from the plugin host to the GF client and
 * reports each outcome through an IMethodRequest. Each request method checks connection and inputs
 * inside BeginInvoke, builds and validates a draft or finds the order, stores the request in one
 * of three dictionaries, then submits. Handlers wired by SubscribeToUpdates find the stored
 * request when the matching event arrives, complete it and remove it; without that subscription a
 * submitted request never completes. The handlers also forward orders to the host, and
 * SendHistoryAsync sends every existing order except compound market orders.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GF.Api;
using GF.Api.Orders;
using GF.Api.Orders.Drafts;
using GF.Api.Orders.Drafts.Validation;
using GF.Api.Orders.Fills;
using GF.Api.Values.Orders;
using InteractiveData.eSignalDesktop.Trading;

namespace eSignal.Desktop.Trading.WelveNia
{
    internal class OrderController : BaseController
    {
        /// <summary>
        /// Pending placements keyed by the GUID written into the draft's comments, since the order
        /// ID is not known until the order is confirmed.
        /// </summary>
        private readonly Dictionary<string, IMethodRequest> m_placingOrders = new Dictionary<string, IMethodRequest>();
        /// <summary>
        /// Pending modifications keyed by the order ID text; an entry leaves only when a Replace
        /// command for that order is confirmed or rejected.
        /// </summary>
        private readonly Dictionary<string, IMethodRequest> m_replacingOrders = new Dictionary<string, IMethodRequest>();
        /// <summary>
        /// Pending cancellations keyed by the order ID text; OnOrderStateChanged removes an entry
        /// once the order reaches Cancelled, Completed or Rejected.
        /// </summary>
        private readonly Dictionary<string, IMethodRequest> m_cancelingOrders = new Dictionary<string, IMethodRequest>();

        public OrderController(IPluginHost pluginHost, IGFClient gfClient)
            : base(pluginHost, gfClient)
        {
        }

        public override void SendHistoryAsync()
        {
            m_gfClient.Threading.BeginInvoke(
                () =>
                {
                    if (!m_gfClient.Connection.Aggregate.IsConnected)
                        return;

                    foreach (var order in m_gfClient.Orders.Get())
                    {
                        // Same filter as the execution history: compound market orders are not
                        // sent.
                        if (order.Type != GF.Api.Values.Orders.OrderType.CompoundMarketOrder)
                        {
                            m_pluginHost.SendOrder(order.ToESignalOrder());
                        }
                    }

                    // The end marker and message follow only a connected run; the early return
                    // skips both.
                    m_pluginHost.EndOrderHistory();
                    m_pluginHost.SendMessage("Orders information received");
                });
        }

        public override void SubscribeToUpdates()
        {
            m_gfClient.Orders.OrderConfirmed += OnOrderConfirmed;
            // CommandUpdated is the only route that completes a modify request.
            m_gfClient.Orders.CommandUpdated += ModificationConfirmed;
            m_gfClient.Orders.OrderStateChanged += OnOrderStateChanged;
        }

        public void PlaceOrderAsync(OrderData orderData, IMethodRequest request)
        {
            // The cast runs on the caller's thread before anything is queued; a different
            // OrderData subtype throws InvalidCastException here instead of failing the request.
            var order = (GFPlugin.OrderData)orderData;

            m_gfClient.Threading.BeginInvoke(
                () =>
                {
                    if (!m_gfClient.Connection.Aggregate.IsConnected)
                    {
                        request.Failed("Connection lost");
                        return;
                    }

                    // Accounts are matched on exact Spec, and the first match wins.
                    var account = m_gfClient.Accounts.Get().FirstOrDefault(x => x.Spec == order.Account);
                    if (account == null)
                    {
                        request.Failed($"Account '{order.Account}' is unknown.");
                        return;
                    }

                    var contract = m_gfClient.Contracts.Get(order.Symbol);
                    if (contract == null)
                    {
                        request.Failed($"Symbol '{order.Symbol}' is unknown.");
                        return;
                    }

                    // A fresh GUID goes into the order comments; OnOrderConfirmed reads it back
                    // from order.Comments as the key that finds this request.
                    var comments = System.Guid.NewGuid().ToString();
                    var draft = new OrderDraftBuilder()
                                .WithAccountID(account.ID)
                                .WithContractID(contract.ID)
                                .WithSide(order.GfApiOrderSide())
                                .WithOrderType((GF.Api.Values.Orders.OrderType)order.Type.Value)
                                .WithQuantity(order.TotalQuantity)
                                .WithComments(comments)
                                .WithFlags(order.Expiry.toGfOrderFlags());
                    // A stop and a limit together go in as Price (stop) and Price2 (limit); a
                    // single price goes into Price. For example, stop 101 and limit 100.5 give
                    // Price 101 and Price2 100.5, which ToESignalOrder reads back for a StopLimit
                    // order.
                    if (order.StopPrice.HasValue && order.LimitPrice.HasValue)
                    {
                        draft.WithPrice(order.StopPrice.Value)
                                .WithPrice2(order.LimitPrice.Value);
                    }
                    else if (order.StopPrice.HasValue)
                    {
                        draft.WithPrice(order.StopPrice.Value);
                    }
                    else if (order.LimitPrice.HasValue)
                    {
                        draft.WithPrice(order.LimitPrice.Value);
                    }

                    OrderDraft orderDraft;
                    try
                    {
                        orderDraft = draft.Build();
                    }
                    catch (System.ArgumentException ex)
                    {
                        // An ArgumentException naming the Flags parameter is reported as an
                        // invalid TiF; any other argument error passes its own message. Either way
                        // nothing is stored or sent.
                        if (ex.ParamName == "Flags")
                        {
                            request.Failed("Invalid TiF for this kind of order");
                        }
                        else
                        {
                            request.Failed(ex.Message);
                        }

                        return;
                    }

                    var validationErrors = m_gfClient.Orders.Drafts.Validate(orderDraft);
                    // The request gets only the first error, while the host message lists them
                    // all; with errors "A" and "B" it ends "failed:  A; B;".
                    if (validationErrors.Any())
                    {
                        request.Failed(validationErrors.First().Message);
                        var problemDescription = new StringBuilder("ERROR. Attempt to place the order failed: ");
                        foreach (var e in validationErrors)
                            problemDescription.Append(" " + e.Message + ";");

                        m_pluginHost.SendMessage(problemDescription.ToString());
                        return;
                    }

                    // The request is stored before SendOrder, so it is already in place when the
                    // confirmation is looked up.
                    m_placingOrders[comments] = request;
                    m_gfClient.Orders.SendOrder(orderDraft);
                });
        }

        public void ReplaceOrderAsync(OrderData orderData, IMethodRequest request)
        {
            var order = (GFPlugin.OrderData)orderData;
            // The ID is parsed before queuing, so a non-numeric ID fails at once on the caller's
            // thread.
            var orderId = order.Id;
            int id;
            if (!int.TryParse(orderId, out id))
            {
                request.Failed($"Order id '{orderId}' is unknown.");
                return;
            }

            m_gfClient.Threading.BeginInvoke(
                () =>
                {
                    if (!m_gfClient.Connection.Aggregate.IsConnected)
                    {
                        request.Failed("Connection lost");
                        return;
                    }

                    var currentOrder = m_gfClient.Orders.Get(OrderID.Create(id));
                    if (currentOrder == null)
                    {
                        request.Failed($"Order id '{id}' is unknown.");
                        return;
                    }

                    // Starts from the current order and overrides type, quantity and flags;
                    // account, contract and side are not set here. Prices are set only when
                    // supplied, using the same layout as placement.
                    var draft =
                        new ModifyOrderDraftBuilder().FromOrder(currentOrder)
                                                     .WithOrderType((GF.Api.Values.Orders.OrderType)order.Type.Value)
                                                     .WithQuantity(order.TotalQuantity)
                                                     .WithFlags(order.Expiry.toGfOrderFlags());
                    if (order.StopPrice.HasValue && order.LimitPrice.HasValue)
                    {
                        draft.WithPrice(order.StopPrice.Value)
                                .WithPrice2(order.LimitPrice.Value);
                    }
                    else if (order.StopPrice.HasValue)
                    {
                        draft.WithPrice(order.StopPrice.Value);
                    }
                    else if (order.LimitPrice.HasValue)
                    {
                        draft.WithPrice(order.LimitPrice.Value);
                    }

                    ModifyOrderDraft orderDraft;
                    try
                    {
                        orderDraft = draft.Build();
                    }
                    catch (System.ArgumentException ex)
                    {
                        if (ex.ParamName == "Flags")
                        {
                            request.Failed("Invalid TiF for this kind of order");
                        }
                        else
                        {
                            request.Failed(ex.Message);
                        }

                        return;
                    }

                    var validationErrors = m_gfClient.Orders.Drafts.Validate(orderDraft);
                    if (validationErrors.Any())
                    {
                        request.Failed(validationErrors.First().Message);
                        var problemDescription = new StringBuilder($"ERROR. Attempt to modify the order {orderId} failed: ");
                        foreach (var e in validationErrors)
                            problemDescription.Append(" " + e.Message + ";");

                        m_pluginHost.SendMessage(problemDescription.ToString());
                        return;
                    }

                    // Keyed by the host's ID text; the request waits for a Replace command on this
                    // order to be confirmed or rejected.
                    m_replacingOrders[orderId] = request;
                    m_gfClient.Orders.ModifyOrder(orderDraft);
                });
        }

        public void CancelOrderAsync(string orderId, IMethodRequest request)
        {
            int id;
            if (!int.TryParse(orderId, out id))
            {
                request.Failed($"Order id '{orderId}' is unknown.");
                return;
            }

            m_gfClient.Threading.BeginInvoke(
                () =>
                {
                    if (!m_gfClient.Connection.Aggregate.IsConnected)
                    {
                        request.Failed("Connection lost");
                        return;
                    }

                    // Looked up by the parsed integer through OrderID.Create; null means the
                    // client has no such order.
                    var order = m_gfClient.Orders.Get(OrderID.Create(id));
                    if (order == null)
                    {
                        request.Failed($"Order id '{id}' is unknown.");
                        return;
                    }

                    // An order already Completed, Cancelled or Rejected is refused at once; these
                    // are the same states OnOrderStateChanged treats as ending a cancel.
                    var orderState = order.CurrentState;
                    if (orderState == GF.Api.Values.Orders.OrderState.Completed || orderState == GF.Api.Values.Orders.OrderState.Cancelled ||
                        orderState == GF.Api.Values.Orders.OrderState.Rejected)
                    {
                        request.Failed($"Order '{order.ID}' already in state: {order.CurrentState}");
                        return;
                    }

                    // Stored before CancelOrder is called; success comes only when the order
                    // reaches Cancelled.
                    m_cancelingOrders[orderId] = request;
                    m_gfClient.Orders.CancelOrder(order.ID, SubmissionType.Unspecified);
                });
        }

        /// <summary>
        /// Completes a placement whose GUID matches the confirmed order's comments, passing the new
        /// numeric ID as the result. Confirmed orders with no matching entry are still forwarded to
        /// the host.
        /// </summary>
        void OnOrderConfirmed(IGFClient client, OrderConfirmedEventArgs e)
        {
            var order = e.Order;
            if (m_placingOrders.ContainsKey(order.Comments))
            {
                m_placingOrders[order.Comments].Succeeded(order.ID.Value.ToString());
                m_placingOrders.Remove(order.Comments);
            }
            m_pluginHost.SendOrder(order.ToESignalOrder());
        }

        /// <summary>
        /// Only Replace commands on orders with a pending modify are handled. Confirmed completes
        /// the request with the ID and forwards the updated order; Rejected fails it with
        /// "Rejected"; any other command state leaves it pending.
        /// </summary>
        void ModificationConfirmed(IGFClient client, GF.Api.Orders.Commands.CommandUpdatedEventArgs e)
        {
            if (e.Command.Type != CommandType.Replace)
                return;
            var orderId = e.Order.ID.ToString();
            if (!m_replacingOrders.ContainsKey(orderId))
                return;
            switch (e.Command.State)
            {
                case GF.Api.Values.Orders.CommandState.Confirmed:
                    m_replacingOrders[orderId].Succeeded(orderId);
                    m_replacingOrders.Remove(orderId);
                    // Forwarding happens only on Confirmed; a rejected modify sends no order from
                    // this handler.
                    m_pluginHost.SendOrder(e.Order.ToESignalOrder());
                    break;
                case GF.Api.Values.Orders.CommandState.Rejected:
                    m_replacingOrders[orderId].Failed("Rejected");
                    m_replacingOrders.Remove(orderId);
                    break;
            }
        }

        void OnOrderStateChanged(IGFClient client, OrderStateChangedEventArgs e)
        {
            // Orders whose numeric ID is zero or negative are ignored entirely, neither matched to
            // a cancel nor forwarded.
            if (e.Order.ID.Value <= 0)
                return;

            var orderId = e.Order.ID.Value.ToString();
            // Cancelled completes a cancel request, and an order that fills or is rejected first
            // fails it. Any other state leaves it pending. The order is forwarded below either way.
            if (e.Order.CurrentState == GF.Api.Values.Orders.OrderState.Cancelled && m_cancelingOrders.ContainsKey(orderId))
            {
                m_cancelingOrders[orderId].Succeeded(orderId);
                m_cancelingOrders.Remove(orderId);
            }
            else if ((e.Order.CurrentState == GF.Api.Values.Orders.OrderState.Completed || e.Order.CurrentState == GF.Api.Values.Orders.OrderState.Rejected) &&
                     m_cancelingOrders.ContainsKey(orderId))
            {
                m_cancelingOrders[orderId].Failed($"Order '{orderId}' already in state: {e.Order.CurrentState}");
                m_cancelingOrders.Remove(orderId);
            }
            m_pluginHost.SendOrder(e.Order.ToESignalOrder());
        }
    }
}
