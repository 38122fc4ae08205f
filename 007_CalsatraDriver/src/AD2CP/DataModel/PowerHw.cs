/*
 * Maps two prefix-syntax commands onto double-valued properties. PowerHw covers the "PWRHW"
 * command with twelve keys. AD covers the "AD" command with sixteen keys, the same eight as AdCont
 * followed by eight more.
 */
namespace Calsatra.Driver.AD2CP.DataModel
{
    /// <summary>
    /// Most keys are upper-case flag-like names. The property names rewrite them into C# style, for
    /// example TX_PWR_DAC becomes Tx_Power_DAC.
    /// </summary>
    [CommandDefinition("PWRHW", CommandSyntaxType.Prefix)]
    public class PowerHw
    {
        #region Properties
        /// <summary>
        /// A C# identifier cannot begin with a digit, so the "5V3" key is stored as V5V3 and
        /// "12V_TX_ON" as Tx_12V_On.
        /// </summary>
        [CommandParameter("5V3")]
        public double V5V3 { get; set; }
        [CommandParameter("FPGA_PWRON")]
        public double FPGA_PowerOn { get; set; }
        [CommandParameter("12V_TX_ON")]
        public double Tx_12V_On { get; set; }
        [CommandParameter("TX_BOOST_ON_X")]
        public double Tx_Boost_On_X { get; set; }
        [CommandParameter("TX_POWER_ON")]
        public double Tx_Power_On { get; set; }
        [CommandParameter("TX_CURRENT_MES_OFF")]
        public double Tx_Current_Mes_Off { get; set; }
        [CommandParameter("TX_BOOST_POWER_ON")]
        public double Tx_Boost_Power_On { get; set; }
        [CommandParameter("ENB_ADC")]
        public double Enable_ADC { get; set; }
        [CommandParameter("TX_PWR_DAC")]
        public double Tx_Power_DAC { get; set; }
        [CommandParameter("TX_BOOST_DAC")]
        public double Tx_Boost_DAC { get; set; }
        [CommandParameter("TX_CAP_CHARGE_ON")]
        public double Tx_Cap_Charge_On { get; set; }
        [CommandParameter("TX_POWER_OFF")]
        public double Tx_Power_Off { get; set; }
        #endregion
    }

    /// <summary>
    /// AdCont maps the same "AD" command name with float properties. The two classes disagree on
    /// numeric type and on how many keys they cover.
    /// </summary>
    [CommandDefinition("AD", CommandSyntaxType.Prefix)]
    public class AD
    {
        #region Properties
        [CommandParameter("RAWPOWER")]
        public double RawPower { get; set; }
        [CommandParameter("INPCUR")]
        public double InputCurrent { get; set; }
        [CommandParameter("TXINPCUR")]
        public double TxInputCurrent { get; set; }
        [CommandParameter("TXCUR")]
        public double TxCurrent { get; set; }
        [CommandParameter("V5V3")]
        public double V5V3 { get; set; }
        [CommandParameter("V3V3")]
        public double V3V3 { get; set; }
        [CommandParameter("CAPBANK")]
        public double CapBank { get; set; }
        [CommandParameter("TXPOWER")]
        public double TxPower { get; set; }
        /// <summary>
        /// These are the eight keys that AdCont lacks, starting with DIRBATTERY and ending with
        /// TP35.
        /// </summary>
        [CommandParameter("DIRBATTERY")]
        public double DirBattery { get; set; }
        [CommandParameter("BATTERYIN")]
        public double BatteryIn { get; set; }
        [CommandParameter("SERIALIN")]
        public double SerialIn { get; set; }
        [CommandParameter("ETHIN")]
        public double EthIn { get; set; }
        [CommandParameter("TP32")]
        public double TP32 { get; set; }
        [CommandParameter("TP33")]
        public double TP33 { get; set; }
        [CommandParameter("TP34")]
        public double TP34 { get; set; }
        [CommandParameter("TP35")]
        public double TP35 { get; set; }
        #endregion
    }
}
