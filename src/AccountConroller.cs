/*
 * Sends account balances to the plugin host, first as a history batch and then whenever an
 * account's summary or balance changes. SendHistoryAsync queues its work through the client's
 * BeginInvoke, turns each account into an AccountData through AccountsInfoChanged, records each
 * account's Spec in Accounts, and closes the batch with EndAccountHistory. SubscribeToUpdates
 * hooks two account events to that same builder, so live and history records share one shape.
 */
using System.Collections.Generic;
using GF.Api;
using InteractiveData.eSignalDesktop.Trading;

namespace eSignal.Desktop.Trading.WelveNia
{
    using GFPlugin;

    internal class AccountConroller : BaseController
    {
        /// <summary>
        /// Read-only view of the Specs gathered by SendHistoryAsync; the update events do not add
        /// to it.
        /// </summary>
        public IReadOnlyList<string> Accounts => m_accounts;

        readonly List<string> m_accounts = new List<string>();

        public AccountConroller(IPluginHost pluginHost, IGFClient gfClient)
            : base(pluginHost, gfClient)
        {
        }

        public override void SendHistoryAsync()
        {
            // When not connected the lambda returns before EndAccountHistory, so the host gets no
            // end marker for that call.
            m_gfClient.Threading.BeginInvoke(() =>
            {
                if (!m_gfClient.Connection.Aggregate.IsConnected)
                    return;

                foreach (var account in m_gfClient.Accounts.Get())
                {
                    // The Spec is recorded before the record is built, so an account whose record
                    // throws is still listed.
                    m_accounts.Add(account.Spec);
                    // An account whose record can't be built is left out and told of, so the
                    // rest of the batch is still sent.
                    try
                    {
                        AccountsInfoChanged(account);
                    }
                    catch (InteractiveData.eSignalDesktop.Trading.Exceptions.Exception ex)
                    {
                        m_pluginHost.SendMessage(ex.Message);
                    }
                }

                m_pluginHost.EndAccountHistory();

                m_pluginHost.SendMessage("Accounts information received");
            });
        }

        public override void SubscribeToUpdates()
        {
            m_gfClient.Accounts.AccountSummaryChanged += (c, args) => { AccountsInfoChanged(args.Account); };
            m_gfClient.Accounts.BalanceChanged += (c, args) => { AccountsInfoChanged(args.Account); };
        }

        void AccountsInfoChanged(GF.Api.Accounts.IAccount account)
        {
            // The record is built from TotalBalance; a currency that eSignalCurrency does not map,
            // such as CHF, throws here and the exception reaches the caller.
            var balance = account.TotalBalance;
            var accountData = new AccountData(account.Spec)
                              {
                                  Balance = balance.Cash,
                                  Currency = balance.Currency.eSignalCurrency(),
                                  CurrencyPrice = balance.Currency.CurrentPrice,
                                  FutPL = balance.FutPnL,
                                  InitialMargin = balance.InitialMargin,
                                  MaintenanceMargin = balance.MaintenanceMargin,
                                  OptPl = balance.OptPnL,
                                  ClearingHouse = account.ClearingHouse.Name,
                                  NetLiquidation = balance.NetLiquidatingValue
                              };
            m_pluginHost.SendAccount(accountData);
        }
    }
}
