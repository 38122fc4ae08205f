/*
 * Maps the prefix-syntax "AD" command onto eight float readings, one per parameter key.
 */
namespace Calsatra.Driver.AD2CP.DataModel
{
    /// <summary>
    /// The AD class in PowerHw.cs uses the same command name and these eight keys with double
    /// properties, and it adds eight more keys. A change to a key here may need the same change
    /// there.
    /// </summary>
    [CommandDefinition("AD", CommandSyntaxType.Prefix)]
    public class AdCont
    {
        #region Properties
        [CommandParameter("RAWPOWER")]
        public float RawPower { get; set; }
        [CommandParameter("INPCUR")]
        public float InputCurrent { get; set; }
        [CommandParameter("TXINPCUR")]
        public float TxInputCurrent { get; set; }
        [CommandParameter("TXCUR")]
        public float TxCurrent { get; set; }
        [CommandParameter("V5V3")]
        public float V5V3 { get; set; }
        [CommandParameter("V3V3")]
        public float V3V3 { get; set; }
        [CommandParameter("CAPBANK")]
        public float CapBank { get; set; }
        [CommandParameter("TXPOWER")]
        public float TxPower { get; set; }
        #endregion
    }
}
