/*
 * Base for wizard pages: adds a header and a clip-to-limits flag, and makes every page implement
 * MessageNotification.
 */
namespace Calsatra.SeaConfig.Core.DeployWizardModel
{
    public abstract class ContentViewModel : WizardViewModel
    {
        public abstract override void MessageNotification(string message, object source, object args);

        public string Header { get; set; }
        public bool ClipValueToMinMax { get; set; }

    }
}
