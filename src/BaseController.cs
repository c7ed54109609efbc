/*
 * Holds the plugin host and trading client shared by every controller, and declares the history
 * send and update subscription that each controller implements.
 */
using GF.Api;
using InteractiveData.eSignalDesktop.Trading;

namespace eSignal.Desktop.Trading.WelveNia
{
    internal abstract class BaseController
    {
        protected readonly IPluginHost m_pluginHost;
        protected readonly IGFClient m_gfClient;

        public BaseController(IPluginHost pluginHost, IGFClient gfClient)
        {
            m_pluginHost = pluginHost;
            m_gfClient = gfClient;
        }

        public abstract void SendHistoryAsync();
        public abstract void SubscribeToUpdates();
    }
}
