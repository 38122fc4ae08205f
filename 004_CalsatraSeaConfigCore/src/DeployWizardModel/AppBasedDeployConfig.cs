/*
 * Defines the JSON-serialized model of an application-based instrument deployment and the helpers
 * that interpret its Application flag values. AppBasedDeployConfig holds the top-level settings
 * and one ApplicationConfig per measurement cycle, with Newtonsoft attributes fixing the JSON key
 * names. ApplicationConfigHelper splits an Application value into average, burst and extension
 * bits using fixed masks, then counts, orders or picks the named members it contains.
 * EnumExtensions and the two attribute classes read display text and keys attached to enum members
 * through reflection.
 */
using System;
using System.Linq;
using System.Reflection;
using Calsatra.Core.Common;
using Calsatra.SeaConfig.Core.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
using Xceed.Wpf.Toolkit;

namespace Calsatra.SeaConfig.Core.DeployWizardModel
{
    /// <summary>
    /// Deployment settings persisted through Newtonsoft; several properties use a JsonProperty
    /// name, and Source is stored under "SWSource".
    /// </summary>
    public class AppBasedDeployConfig : IAppDeploymentConfig
    {
        public AppBasedDeployConfig()
        {
            // Newtonsoft calls this constructor before filling properties, so JSON that has no
            // Version key ends up with CurrentVersion (4).
            Version = CurrentVersion;
        }

        public static readonly int CurrentVersion = 4;
        public int Version { get; set; }
        public string[] ExtDeploymentConfig { get; set; }
        public int AlternatingOptions { get; set; }
        [JsonProperty("SWSource")]
        public string Source { get; set; }

        [JsonProperty("InstrumentId")]
        public InstrumentId InstrumentId { get; set; }
        [JsonProperty("DeploymentName")]
        public string DeploymentName { get; set; }
        [JsonProperty("Comment")]
        public string Comment { get; set; }
        [JsonProperty("ApplicationConfig")]
        public ApplicationConfig[] ApplicationConfig { get; set; }
        [JsonProperty("AlternatingRatio")]
        public int[] AlternatingRatio { get; set; }
        [JsonProperty("DeploymentConfigExtensions")]
        public DeploymentConfigExtension[] DeploymentConfigExtensions { get; set; }

        /// <summary>
        /// Legacy input only: the getter always yields null, and assigning a value converts it into
        /// BatteryCombo. The setter reads InstrumentId.InstrumentType, so InstrumentId must already
        /// be populated when this key is read.
        /// </summary>
        [JsonProperty("BatteryItem")]
        [Obsolete("Use BatteryCombo property")]
        public BatteryItem BatteryItem
        {
            get
            {
                return null;
            }

            set
            {
                if (BatteryCombo == null)
                {
                    BatteryCombo = new BatteryCombo();
                }

                BatteryCombo = BatteryCombo.DefaultFrom(this.InstrumentId.InstrumentType, value);
            }
        }

        [JsonProperty("BatteryCombo")]
        public BatteryCombo BatteryCombo { get; set; }

        [JsonProperty("RecorderItem")]
        public RecorderItem RecorderItem { get; set; }
        [JsonProperty("AhrsInstalled")]
        public bool AhrsInstalled { get; set; }

        [JsonProperty("DeploymentDays")]
        public int DeploymentDays { get; set; }

        public Driver.AD2CP.DataModel.DeploymentConfig DeploymentConfig { get; set; }
    
        /// <summary>
        /// Newtonsoft's ShouldSerialize convention: returning false keeps the BatteryItem key out
        /// of written JSON, so it is read but never written back.
        /// </summary>
        public bool ShouldSerializeBatteryItem()
        {
            return false;
        }
    }

    /// <summary>
    /// Per-configuration tuning values (ranges, end profiles, measurement loads, pulse distance)
    /// carried alongside AppBasedDeployConfig.DeploymentConfigExtensions.
    /// </summary>
    public class DeploymentConfigExtension
    {
        public float AvgDesiredRange { get; set; }
        public float BurstDesiredRange { get; set; }
        public float BurstHrDesiredRange { get; set; }
        public float EchoSounderDesiredRange { get; set; }
        public float AvgEndProfile { get; set; }
        public float BurstEndProfile { get; set; }
        public float BurstHrEndProfile { get; set; }
        public float EchoSounderEndProfile { get; set; }
        public int AIStep { get; set; }
        public double RangeStep { get; set; }
        public bool BurstMeasurementContinuous { get; set; }
        public float AvgMeasurementLoad { get; set; }
        public float MinAvgMeasurementLoad { get; set; }
        public float MaxAvgMeasurementLoad { get; set; }
        public bool AvgAutoMeasurementLoad { get; set; }
        public float AvgMeasurementLoadTick { get; set; }
        public float BurstMeasurementLoad { get; set; }
        public bool BurstAutoMeasurementLoad { get; set; }
        public float BurstMeasurementLoadTick { get; set; }
        public PulseDistanceType PulseDistanceAutoOption { get; set; }
        public PulseDistanceType PulseDistance { get; set; }
        public float DistanceToBottom { get; set; }
        public float DistanceToSurface { get; set; }
        public float DesiredVelocityRange { get; set; }
        public List<System.UInt16> ValidBurstIntervals { get; set; }
        public System.UInt16 MeasurementIntervalAlternate { get; set; }


        public DeploymentConfigExtension()
        {
            // Starts as an empty list so callers can add intervals without a null check.
            ValidBurstIntervals = new List<UInt16>();
        }
    }

    // Config for a one measurement cycle
    public class ApplicationConfig
    {
        public bool Enabled;
        /// <summary>
        /// StringEnumConverter writes these enums as member names rather than numbers.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public Application Application;
        [JsonConverter(typeof(StringEnumConverter))]
        public Mounting Mounting;
        [JsonConverter(typeof(StringEnumConverter))]
        public Orientation Orientation;
        [JsonConverter(typeof(StringEnumConverter))]
        public Geography Geography;
        [JsonConverter(typeof(StringEnumConverter))]
        public SoundVelocity SoundVelocity;
        public double SoundVelocityValue;
        public double Salinity;
        public bool StrongWaves;
        public double ProfileRange;

        public double InstrumentDepth;
        
        public double TidalRange;
        
        public bool BurstHR;
        public bool BurstHR5;
        public bool WaveProcessing;

    }

    public static class ApplicationConfigHelper
    {
        /// <summary>
        /// Bit layout of Application: bits 0–15 mark average apps, bits 16–31 burst apps, and bits
        /// 32–39 extension apps.
        /// </summary>
        public const ulong AvgFlagMask = 0xFFFF;
        public const ulong BurstFlagMask = 0xFFFF0000;
        public const ulong ExtensionFlagMask = 0xFF00000000;

        // Default SNR adjustment values based on instrument type and geography
        public static float SnrAdjustment(this InstrumentType instrumentType, Geography geography)
        {
            // P67 returns 0 whatever the geography; for other types OpenOcean gives -5,
            // ArcticRegion gives -10, and any other geography gives 0.
            if (instrumentType == InstrumentType.P67)
            {
                return 0;
            }
            else if (geography == Geography.OpenOcean)
            {
                return -5F;
            }
            else if (geography == Geography.ArcticRegion)
            {
                return -10F;
            }

            return 0;
        }

        /// <summary>
        /// Strips the ExtBurstHR and ExtBurstEchoSounder flags first, so an average app combined
        /// only with those extensions still counts as single. An empty value yields a count of 0
        /// and returns false.
        /// </summary>
        public static bool IsSingle(Application application)
        {
            // check if only single application kind
            return (GetApplicationList(application.RemoveFlag(Application.ExtBurstHR).RemoveFlag(Application.ExtBurstEchoSounder)).Count() == 1);
        }

        /// <summary>
        /// Same stripping as IsSingle, but true when two or more named members remain; a value with
        /// none is neither single nor concurrent.
        /// </summary>
        public static bool IsConcurrent(this Application application)
        {
            //check if only multiple kind
            return (GetApplicationList(application.RemoveFlag(Application.ExtBurstHR).RemoveFlag(Application.ExtBurstEchoSounder)).Count() > 1);
        }

        public static bool IsAlternating(AppBasedDeployConfig appBasedDeployConfig)
        {
            // Counts enabled entries, not flags; ApplicationConfig must be non-null or Count
            // throws ArgumentNullException.
            return appBasedDeployConfig.ApplicationConfig.Count(t => t.Enabled) == 2; // only alternating have 2 enabled apps.
        }

        public static bool IsBurstApp(this Application singleApp)
        {
            // True when any bit in 16–31 is set; e.g. a value with only bit 16 set is a burst app,
            // one with only bit 0 set is not.
            return ((singleApp & (Application)BurstFlagMask) != 0);
        }

        public static bool IsAvgApp(Application singleApp)
        {
            return ((singleApp & (Application)AvgFlagMask) != 0);
        }

        public static bool IsExtensionApp(Application singleApp)
        {
            return ((singleApp & (Application)ExtensionFlagMask) != 0);
        }


        public static Application[] GetApplicationList(this Application application, bool forWizard = true, bool avgLast = false)
        {
            // Collects every declared member whose bits are all contained in the value. HasFlag of
            // a zero value is always true, so any zero-valued member is always matched, which is
            // why None is removed next.
            List<Application> list = Enum.GetValues(typeof(Application)).Cast<Application>().Where(app => application.HasFlag(app)).ToList();
            list.Remove(Application.None);
            // Ordering rules, checked in priority order: average apps first (last when avgLast),
            // then echo sounder relative to burst apps, then HR relative to burst apps, then echo
            // sounder after HR, then HR after anything else.
            list.Sort((a, b) =>
            {
                if (a == b)
                {
                    // Equal elements must compare as 0 for List.Sort.
                    return 0;
                }

                // avg vs burst
                if (avgLast)
                {
                    // With avgLast, an average member compares greater, so it sorts after every
                    // non-average member.
                    if (IsAvgApp(a) && !IsAvgApp(b))
                    {
                        return 1;
                    }
                    else if (IsAvgApp(b) && !IsAvgApp(a))
                    {
                        return -1;
                    }
                }
                else
                {
                    // Default order: an average member sorts before any non-average member.
                    if (IsAvgApp(a) && !IsAvgApp(b))
                    {
                        return -1;
                    }
                    else if (IsAvgApp(b) && !IsAvgApp(a))
                    {
                        return 1;
                    }
                }

                // thick(echo) vs all
                if (forWizard)
                {
                    // In wizard order ExtBurstEchoSounder precedes a burst member; outside the
                    // wizard it follows it. The rule only fires when the other element passes
                    // IsBurstApp.
                    if (a == Application.ExtBurstEchoSounder && IsBurstApp(b))
                    {
                        return -1;
                    }
                    else if (b == Application.ExtBurstEchoSounder && IsBurstApp(a))
                    {
                        return 1;
                    }
                }
                else
                {
                    if (a == Application.ExtBurstEchoSounder && IsBurstApp(b))
                    {
                        return 1;
                    }
                    else if (b == Application.ExtBurstEchoSounder && IsBurstApp(a))
                    {
                        return -1;
                    }
                }

                // hr vs burst
                if (forWizard)
                {
                    // Same wizard/non-wizard reversal as the echo-sounder rule, applied to
                    // ExtBurstHR against burst members.
                    if (a == Application.ExtBurstHR && IsBurstApp(b))
                    {
                        return -1;
                    }
                    else if (b == Application.ExtBurstHR && IsBurstApp(a))
                    {
                        return 1;
                    }
                }
                else
                {
                    if (a == Application.ExtBurstHR && IsBurstApp(b))
                    {
                        return 1;
                    }
                    else if (b == Application.ExtBurstHR && IsBurstApp(a))
                    {
                        return -1;
                    }
                }

                // thick(echo) vs hr
                if (a == Application.ExtBurstEchoSounder && b == Application.ExtBurstHR)
                {
                    // Whichever ordering mode is chosen, the echo sounder always follows HR.
                    return 1;
                }
                else if (b == Application.ExtBurstEchoSounder && a == Application.ExtBurstHR)
                {
                    return -1;
                }

                // hr last
                if (a == Application.ExtBurstHR && b != Application.ExtBurstHR)
                {
                    // Fallback: HR sorts after any element not handled by the earlier rules.
                    return 1;
                }
                else if (b == Application.ExtBurstHR && a != Application.ExtBurstHR)
                {
                    return -1;
                }

                // all others any cost
                return 1;
            });
            // Returns an empty array when the value contains no named members besides None.
            return list.ToArray();
        }

        public static Application GetAvgApplication(Application application)
        {
            // Enum.GetValues orders members by unsigned value, so this picks the lowest-valued
            // contained member with an average bit, or default(Application) (value 0) if there is
            // none.
            return Enum.GetValues(typeof(Application)).Cast<Application>().FirstOrDefault(app => application.HasFlag(app) && IsAvgApp(app));
        }

        /// <summary>
        /// Same lookup as GetAvgApplication but for bits 16–31.
        /// </summary>
        public static Application GetBurstApplication(this Application application)
        {
            return Enum.GetValues(typeof(Application)).Cast<Application>().FirstOrDefault(app => application.HasFlag(app) && IsBurstApp(app));
        }

        public static Application GetExtApplication(Application application)
        {
            // Same lookup restricted to the extension bits 32–39.
            return Enum.GetValues(typeof(Application)).Cast<Application>().FirstOrDefault(app => application.HasFlag(app) && IsExtensionApp(app));
        }
    }

    public static class EnumExtensions
    {
        /// <summary>
        /// Returns null when the value is not exactly one named member (Enum.GetName gives null for
        /// unnamed combinations) or when the member has no KeyAttribute.
        /// </summary>
        public static string GetKey(this Enum value)
        {
            var type = value.GetType();
            string key = Enum.GetName(type, value);
            if (key != null)
            {
                FieldInfo fi = type.GetField(key);
                if (fi != null)
                {
                    KeyAttribute keyAttr =
                   Attribute.GetCustomAttribute(fi,
                   typeof(KeyAttribute), false) as KeyAttribute;
                    if (keyAttr != null)
                    {
                        return keyAttr.Description;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reads System.ComponentModel.DescriptionAttribute from the member's field; null cases
        /// match GetKey.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            var type = value.GetType();
            string name = Enum.GetName(type, value);
            if (name != null)
            {
                var field = type.GetField(name);
                if (field != null)
                {
                    System.ComponentModel.DescriptionAttribute attr =
                           Attribute.GetCustomAttribute(field,
                                     typeof(System.ComponentModel.DescriptionAttribute), false) as System.ComponentModel.DescriptionAttribute;
                    if (attr != null)
                    {
                        return attr.Description;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same lookup as GetDescription, using ShortDescriptionAttribute instead.
        /// </summary>
        public static string GetShortDescription(this Enum value)
        {
            var type = value.GetType();
            string name = Enum.GetName(type, value);
            if (name != null)
            {
                var field = type.GetField(name);
                if (field != null)
                {
                    ShortDescriptionAttribute attr =
                           Attribute.GetCustomAttribute(field,
                                     typeof(ShortDescriptionAttribute), false) as ShortDescriptionAttribute;
                    if (attr != null)
                    {
                        return attr.Description;
                    }
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Holds the short display text that GetShortDescription returns for an enum member.
    /// </summary>
    public class ShortDescriptionAttribute : Attribute
    {
        string value;
        public ShortDescriptionAttribute(string value)
        {
            this.value = value;

        }

        public string Description
        {
            get { return value; }
        }

    }

    /// <summary>
    /// Holds the key string that GetKey returns; it is exposed under the property name Description.
    /// </summary>
    public class KeyAttribute : Attribute
    {
        string value;
        public KeyAttribute(string value)
        {
            this.value = value;

        }

        public string Description
        {
            get { return value; }
        }

    }
}
