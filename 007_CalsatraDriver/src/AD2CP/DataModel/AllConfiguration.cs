
/*
 * Gathers in one object the settings tied to the GETALL command, marked GetOnly; most property
 * names match the command name declared on their type, such as ID, HW, SEASON, PLAN, USER and
 * INST.
 */
namespace Calsatra.Driver.AD2CP.DataModel
{
    [CommandDefinition("GETALL", CommandSyntaxType.GetOnly)]
    public class AllConfiguration
    {
        public BBPId ID { get; set; }
        public BBPHw HW { get; set; }
        public BBPSensors BOARDSENSGET { get; set; }
        public SeasonConfig SEASON { get; set; }

        public PlanConfig PLAN1 { get; set; }
        public ProfileConfig AVG1 { get; set; }

        public PlanConfig PLAN { get; set; }
        public ProfileConfig AVG { get; set; }
        public BBPUserConfig USER { get; set; }
        public BBPInstrumentConfig INST { get; set; }
        public BeamConfiguration[] BeamConfigurations { get; set; }
    }
}
