namespace Calsatra.SeaConfig.Core.Export
{
    /// <summary>Writes converted AD2CP data (MATLAB, PD0, CSV): the configuration, then records, then Flush.</summary>
    public interface IExporter
    {
        void SetConfig(object config);

        void AppendData(object o);

        void Flush();
    }
}
