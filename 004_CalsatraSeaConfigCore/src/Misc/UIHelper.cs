/*
 * Maps a wizard Application value to the header text of its page, looking up localized names by
 * "UIHelper.*" keys through LocalizationHelper. GetModeHeaderName tests average first, then burst,
 * then the extension kinds, handing the first two to GetAvgHeaderName and GetBurstHeaderName. Each
 * lookup first narrows the value with the matching ApplicationConfigHelper getter and then
 * switches on the result. Values outside the listed cases get a generic header or their enum name.
 */
using Calsatra.SeaConfig.Core.DeployWizardModel;

namespace Calsatra.SeaConfig.Core.Misc
{
    /// <summary>Localized header names of the wizard's mode pages (resource keys "UIHelper.*").</summary>
    public static class UIHelper
    {
        /// <summary>Header of the page of one application (average, burst or extension).</summary>
        public static string GetModeHeaderName(Application application, InstrumentType instrumentType)
        {
            // The order matters: if both IsAvgApp and IsBurstApp hold for a value, the average
            // header wins because it is checked first.
            if (ApplicationConfigHelper.IsAvgApp(application))
            {
                return GetAvgHeaderName(application);
            }

            if (ApplicationConfigHelper.IsBurstApp(application))
            {
                return GetBurstHeaderName(application);
            }

            // Only values that are neither average nor burst reach this switch, which narrows them
            // to their extension part.
            switch (ApplicationConfigHelper.GetExtApplication(application))
            {
                case Application.ExtBurstHR:
                    return LocalizationHelper.GetValue("UIHelper.HR");
                case Application.ExtBurstEchoSounder:
                    return LocalizationHelper.GetValue("UIHelper.EchoSounder");
                default:
                    // Extensions other than HR and echo sounder get the enum name, which is not
                    // localized.
                    return application.ToString();
            }
        }

        /// <summary>Header of the average part of a plan.</summary>
        public static string GetAvgHeaderName(Application application)
        {
            // The average part is taken out of the value first, so a combined application is named
            // after its average kind.
            switch (ApplicationConfigHelper.GetAvgApplication(application))
            {
                case Application.AvgFine:
                    return LocalizationHelper.GetValue("UIHelper.FineProfile");
                case Application.AvgCoarse:
                    return LocalizationHelper.GetValue("UIHelper.CoarseProfile");
                case Application.AvgBottomTrack:
                    return LocalizationHelper.GetValue("UIHelper.AvgBottomTrack");
                default:
                    // Average kinds not listed above share the generic "UIHelper.Average" header.
                    return LocalizationHelper.GetValue("UIHelper.Average");
            }
        }

        /// <summary>Header of the burst part of a plan.</summary>
        public static string GetBurstHeaderName(Application application)
        {
            // The burst part is taken out of the value first, so a combined application is named
            // after its burst kind.
            switch (ApplicationConfigHelper.GetBurstApplication(application))
            {
                case Application.BurstWaves:
                    return LocalizationHelper.GetValue("UIHelper.Waves");
                case Application.BurstWaveHeight:
                    return LocalizationHelper.GetValue("UIHelper.WaveHeight");
                case Application.BurstWaves5Beams:
                    return LocalizationHelper.GetValue("UIHelper.WavesAndBurst");
                case Application.BurstIceThickness:
                    return LocalizationHelper.GetValue("UIHelper.IceDraft");
                case Application.BurstTide:
                    return LocalizationHelper.GetValue("UIHelper.Tide");
                case Application.BurstAltimeter:
                    return LocalizationHelper.GetValue("UIHelper.Altimeter");
                case Application.BurstEchoSounder:
                    // its echo-sounder extension's page is "UIHelper.EchoSounder"; the window finds a step's page by header
                    return LocalizationHelper.GetValue("UIHelper.EchoInterval");
                default:
                    // Burst kinds not listed above share the generic "UIHelper.Burst" header.
                    return LocalizationHelper.GetValue("UIHelper.Burst");
            }
        }
    }
}
