namespace eSignal.Desktop.Trading.WelveNia.GFPlugin
{
    /// <summary>
    /// The host's position record with the broker's own profit and commission fields.
    /// </summary>
    public class PositionData : InteractiveData.eSignalDesktop.Trading.PositionData
    {
        public PositionData(string id, string symbol)
            : base(id, symbol)
        {
        }

        public double NetGain { get; set; }
        public double CutOff { get; set; }
        public double OpenCommissions { get; set; }
        public double Ote { get; set; }
        public double RealizedCommissions { get; set; }
        public double SettlePnl { get; set; }
        public double Gain { get; set; }
    }
}
