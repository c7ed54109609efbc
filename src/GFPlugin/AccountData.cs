namespace eSignal.Desktop.Trading.WelveNia.GFPlugin
{
    /// <summary>
    /// The host's account record with the broker's own fields.
    /// </summary>
    public class AccountData : InteractiveData.eSignalDesktop.Trading.AccountData
    {
        public AccountData(string spec)
            : base(spec)
        {
        }

        public double FutPL { get; set; }
        public double OptPl { get; set; }
        public string ClearingHouse { get; set; }
        public double NetLiquidation { get; set; }
    }
}
