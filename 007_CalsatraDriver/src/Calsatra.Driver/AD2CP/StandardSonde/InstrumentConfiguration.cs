/*
 * Bundles the assembly configuration, production setup and deployment configuration into one
 * object. The parameterless constructor leaves all three null. The other stores the given
 * references as passed, with no null checks.
 */
namespace Calsatra.Driver.AD2CP.DataModel
{
    public class InstrumentConfiguration
    {
        #region Properties
        public AssemblyConfiguration AssemblyConfiguration { get; set; }
        public ProductionSetup ProductionSetup { get; set; }
        public DeploymentConfiguration DeploymentConfiguration { get; set; }
        #endregion
        #region Constructor
        public InstrumentConfiguration()
        {

        }
        public InstrumentConfiguration(AssemblyConfiguration assemblyConfiguration, ProductionSetup prodSetup, DeploymentConfiguration deploymentConfiguration)
        {
            AssemblyConfiguration = assemblyConfiguration;
            ProductionSetup = prodSetup;
            DeploymentConfiguration = deploymentConfiguration;
        }
        #endregion
    }
}
