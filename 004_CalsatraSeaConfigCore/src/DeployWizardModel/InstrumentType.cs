namespace Calsatra.SeaConfig.Core.DeployWizardModel
{
    /// <summary>
    /// Instrument families of the wizard. InstrumentId.GetType takes the first value whose name the instrument name
    /// contains, so SignatureNone (nothing found) is 0 and Signature1000 stands before Signature100.
    /// RANGER, AQUADOPPHR, HR, Profiler, EchoSounder and Forecaster are the other families the program's windows name;
    /// they stand after the Signature names so that those are found first, and AQUADOPPHR before HR.
    /// </summary>
    public enum InstrumentType
    {
        /// <summary>
        /// Values are implicit and sequential, so a member added anywhere but the end renumbers
        /// every later one.
        /// </summary>
        SignatureNone = 0,
        Signature55,
        Signature1000,
        Signature100,
        Signature250,
        Signature500,
        AD2CP,
        P67,
        RANGER,
        AQUADOPPHR,
        HR,
        Profiler,
        EchoSounder,
        Forecaster
    }
}
