/*
 * Sends account positions to the plugin host as PositionData, one record per contract held in an
 * account. SendHistoryAsync runs PositionsChanged over every account inside BeginInvoke and then
 * ends the batch. SubscribeToUpdates reruns it for an account on each AvgPositionChanged,
 * resending all of that account's positions.
 */
using GF.Api;
using GF.Api.Accounts;
using InteractiveData.eSignalDesktop.Trading;

namespace eSignal.Desktop.Trading.WelveNia
{
    internal class PositionController : BaseController
    {
        public PositionController(IPluginHost pluginHost, IGFClient gfClient)
            : base(pluginHost, gfClient)
        {
        }

        public override void SendHistoryAsync()
        {
            m_gfClient.Threading.BeginInvoke(() =>
            {
                if (!m_gfClient.Connection.Aggregate.IsConnected)
                    return;

                // An account with no positions sends nothing, but the end marker still follows.
                foreach (var account in m_gfClient.Accounts.Get())
                    PositionsChanged(account);

                m_pluginHost.EndPositionHistory();

                m_pluginHost.SendMessage("Positions information received");
            });
        }

        public override void SubscribeToUpdates()
        {
            m_gfClient.Accounts.AvgPositionChanged += (c, args) => { PositionsChanged(args.Account); };
        }

        void PositionsChanged(IAccount account)
        {
            // AvgPositions pairs each contract (the key) with its position (the value).
            foreach (var position in account.AvgPositions)
            {
                var gfPosition = position.Value;
                var gfContract = position.Key;
                // The ID joins Spec and symbol with no separator, so Spec "A1" with symbol "ESZ5"
                // gives "A1ESZ5"; a resent position keeps the same ID.
                var id = account.Spec + gfContract.Symbol;
                // Quantity and AveragePrice come from the net side of the position. Gain feeds
                // both RealizedProfitLoss and Gain, and InitialMargin comes from
                // CurrencyInitialMargin.
                var positionData = new GFPlugin.PositionData(id, gfContract.Symbol)
                                    {
                                       Account = account.Spec,
                                       Quantity = gfPosition.Net.Volume,
                                       AveragePrice = gfPosition.Net.Price,
                                       RealizedProfitLoss = gfPosition.Gain,
                                       InitialMargin = gfPosition.CurrencyInitialMargin,
                                       MaintenanceMargin = gfPosition.MaintenanceMargin,
                                       NetGain = gfPosition.NetGain,
                                       CutOff = gfPosition.CutOff,
                                       OpenCommissions = gfPosition.OpenCommissions,
                                       Ote = gfPosition.OTE,
                                       RealizedCommissions = gfPosition.RealizedCommissions,
                                       SettlePnl = gfPosition.SettlePnL,
                                       Gain = gfPosition.Gain
                                    };
                m_pluginHost.SendPosition(positionData);
            }
        }
    }
}
