/*
 * Wires the host to the broker client. The constructor builds an account, position, order and
 * execution controller, all sharing the same host and client, and subscribes each to the client's
 * updates before any login. Each time LoginCompleted fires, all four send their history in array
 * order: accounts, positions, orders, then executions. Connect only forwards the credentials, so
 * the history is sent from the login event rather than from Connect. Place, replace and cancel go
 * straight to the order controller, and Accounts is read from the account controller.
 */
using System.Collections.Generic;
using GF.Api;
using InteractiveData.eSignalDesktop.Trading;

namespace eSignal.Desktop.Trading.WelveNia.GFPlugin
{
    /// <summary>
    /// The start: creates the four controllers, subscribes them to the client's events, sends
    /// their history at each completed login and hands the host's order requests on.
    /// </summary>
    public class Plugin
    {
        readonly IGFClient m_gfClient;
        readonly AccountConroller m_accountController;
        readonly OrderController m_orderController;
        readonly BaseController[] m_controllers;

        public Plugin(IPluginHost pluginHost, IGFClient gfClient)
        {
            m_gfClient = gfClient;
            m_accountController = new AccountConroller(pluginHost, gfClient);
            m_orderController = new OrderController(pluginHost, gfClient);
            // The array order sets the order in which history is sent at each login;
            // m_accountController and m_orderController are the same objects as its first and
            // third entries, kept in fields for direct calls.
            m_controllers = new BaseController[]
                            {
                                m_accountController,
                                new PositionController(pluginHost, gfClient),
                                m_orderController,
                                new ExecutionController(pluginHost, gfClient)
                            };
            foreach (var controller in m_controllers)
                controller.SubscribeToUpdates();
            m_gfClient.Connection.Aggregate.LoginCompleted += (c, args) =>
            {
                foreach (var controller in m_controllers)
                    controller.SendHistoryAsync();
            };
        }

        public IReadOnlyList<string> Accounts => m_accountController.Accounts;

        public void Connect(string userName, string password)
        {
            m_gfClient.Connection.Aggregate.Connect(userName, password);
        }

        public void PlaceOrderAsync(InteractiveData.eSignalDesktop.Trading.OrderData orderData, IMethodRequest request)
        {
            m_orderController.PlaceOrderAsync(orderData, request);
        }

        public void ReplaceOrderAsync(InteractiveData.eSignalDesktop.Trading.OrderData orderData, IMethodRequest request)
        {
            m_orderController.ReplaceOrderAsync(orderData, request);
        }

        public void CancelOrderAsync(string orderId, IMethodRequest request)
        {
            m_orderController.CancelOrderAsync(orderId, request);
        }
    }
}
