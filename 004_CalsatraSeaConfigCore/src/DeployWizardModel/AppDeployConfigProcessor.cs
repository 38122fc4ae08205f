/*
 * Keeps a two-plan deployment configuration consistent while it is edited. On each mediator
 * notification it mirrors plan 0 into plan 1 for matching applications when alternation is
 * enabled, refreshes derived option values, then clamps and derives the average-profile, burst,
 * high-resolution burst and echo-sounder settings of each plan. The limits come from a per-plan
 * condition resolver supplied by the model factory. After the per-plan pass, one cross-plan rule
 * chosen by the pair of applications reads the intervals and sample counts just settled, and
 * colleagues are told to refresh the view model. All work changes the shared AppBasedDeployConfig
 * in place, and the constructor also back-fills measurement loads that look unset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Logging;
using Calsatra.AD2CP.Shared;
using Calsatra.Core.Data.Models;
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.Driver.AD2CP.Instrument;
using Calsatra.Driver.AD2CP.Validator;

namespace Calsatra.SeaConfig.Core.DeployWizardModel
{
/// <summary>
/// Acts as a mediator colleague: the constructor registers it and Dispose removes that
/// registration, so dispose each instance when it is no longer needed to stop the shared mediator
/// from calling it.
/// </summary>
public class AppDeployConfigProcessor : IViewModelColleague, IDisposable
{
/// <summary>
/// Holds every array this class reads and writes (DeploymentConfig, ApplicationConfig,
/// DeploymentConfigExtensions, AlternatingRatio), each indexed by plan. ApplicationConfig[1] is
/// read on every notification, so ApplicationConfig needs at least two entries.
/// </summary>
private AppBasedDeployConfig appBasedDeployConfig;
/// <summary>
/// Read only to derive the instrument type from its reported instrument name in ProcessAvgConfig
/// and ProcessEchoSounderConfig; the other instrument checks use appBasedDeployConfig.InstrumentId
/// instead.
/// </summary>
private AD2CPConfiguration ad2cpConfiguration;
/// <summary>
/// Supplies the DeployConfigConditionResolver for an application and plan index; those resolvers
/// hold the ranges and allowed-value lists that the clamps here read and the dynamic ranges written
/// back.
/// </summary>
private ModelFactory modelFactory;
private readonly ILog log = LogManager.GetLogger(typeof(AppDeployConfigProcessor));

/// <summary>
/// Fields are assigned before Register, CheckConsistency and UpdateBurstOptions because all three
/// work through them. CheckConsistency back-fills measurement loads that are still zero from the
/// stored ping counts. UpdateBurstOptions fills ValidBurstIntervals, which ProcessBurstConfig
/// consults for echo-sounder plans.
/// </summary>
public AppDeployConfigProcessor(AD2CPConfiguration ad2cpConfiguration, AppBasedDeployConfig appDeployConfig, ModelFactory modelFactory)
{
appBasedDeployConfig = appDeployConfig;
this.ad2cpConfiguration = ad2cpConfiguration;
this.modelFactory = modelFactory;
// Subscribes to "ProcessDeployConfig"; MessageNotification is the handler and does not look at
// which message arrived.
Mediator.Register(this, new string[] { "ProcessDeployConfig" });
CheckConsistency();
UpdateBurstOptions(appBasedDeployConfig.DeploymentConfig);
}

/// <summary>
/// Every processor uses the same static mediator instance held by WizardViewModel, so registrations
/// and notifications are shared across the wizard.
/// </summary>
public ViewModelMediator Mediator
{
get { return WizardViewModel.mediatorInstance; }
}

/// <summary>
/// Mirrors plan 0 into plan 1 when alternation is enabled, and returns untouched if AlternateConfig
/// is null or disabled. Only the first entry of each plan's application list picks the branch.
/// Bottom track on both plans gets a full copy; another application shared by both plans gets a
/// profile-only copy when both plans profile; differing applications are left alone.
/// </summary>
public void CopyAvgToAlternate()
{
if (appBasedDeployConfig.DeploymentConfig.AlternateConfig == null)
{
return;
}

if (!appBasedDeployConfig.DeploymentConfig.AlternateConfig.Enable)
{
return;
}

// Both lists are built with the same flag arguments and only their first entries are compared
// below; an empty list would throw at [0].
var fineProfileApplication = ApplicationConfigHelper.GetApplicationList(appBasedDeployConfig.ApplicationConfig[0].Application, true, false);
var coarseProfileApplication = ApplicationConfigHelper.GetApplicationList(appBasedDeployConfig.ApplicationConfig[1].Application, true, false);

if (fineProfileApplication[0] == Application.AvgBottomTrack && coarseProfileApplication[0] == Application.AvgBottomTrack)
{
// A zero MeasurementIntervalAlternate is treated as unset and seeded from plan 1's current
// ProfileInterval. This must run before the clone below overwrites PlanConfig[1], or plan 1's own
// interval would be lost.
if (appBasedDeployConfig.DeploymentConfigExtensions[0].MeasurementIntervalAlternate == 0)
{
appBasedDeployConfig.DeploymentConfigExtensions[0].MeasurementIntervalAlternate = appBasedDeployConfig.DeploymentConfig.PlanConfig[1].ProfileInterval;
}

// Replaces the plan-1 array slots with clones of plan 0, so code still holding the previous plan-1
// objects no longer sees the config's values.
appBasedDeployConfig.DeploymentConfig.PlanConfig[1] = (PlanConfig)appBasedDeployConfig.DeploymentConfig.PlanConfig[0].Clone();
appBasedDeployConfig.DeploymentConfig.ProfileConfig[1] = (ProfileConfig)appBasedDeployConfig.DeploymentConfig.ProfileConfig[0].Clone();

// Restores plan 1's own interval after the clone, then sets each plan's AverageInterval equal to
// its ProfileInterval. Example: plan 0 interval 5 and MeasurementIntervalAlternate 10 give
// AverageInterval 5 on plan 0 and 10 on plan 1.
appBasedDeployConfig.DeploymentConfig.PlanConfig[1].ProfileInterval = appBasedDeployConfig.DeploymentConfigExtensions[0].MeasurementIntervalAlternate;
appBasedDeployConfig.DeploymentConfig.ProfileConfig[0].AverageInterval = appBasedDeployConfig.DeploymentConfig.PlanConfig[0].ProfileInterval;
appBasedDeployConfig.DeploymentConfig.ProfileConfig[1].AverageInterval = appBasedDeployConfig.DeploymentConfig.PlanConfig[1].ProfileInterval;

appBasedDeployConfig.DeploymentConfig.BTConfig[1] = (BTConfig)appBasedDeployConfig.DeploymentConfig.BTConfig[0].Clone();
appBasedDeployConfig.DeploymentConfig.TmAvgConfig[1] = (TmAvgConfig)appBasedDeployConfig.DeploymentConfig.TmAvgConfig[0].Clone();
appBasedDeployConfig.DeploymentConfig.TmBottomTrackConfig[1] = (TmBottomTrackConfig)appBasedDeployConfig.DeploymentConfig.TmBottomTrackConfig[0].Clone();

// The extensions are not cloned; only these fields are copied, so plan 1 keeps its own
// MeasurementIntervalAlternate and all burst-related extension values.
appBasedDeployConfig.DeploymentConfigExtensions[1].AIStep = appBasedDeployConfig.DeploymentConfigExtensions[0].AIStep;
appBasedDeployConfig.DeploymentConfigExtensions[1].AvgAutoMeasurementLoad = appBasedDeployConfig.DeploymentConfigExtensions[0].AvgAutoMeasurementLoad;
appBasedDeployConfig.DeploymentConfigExtensions[1].AvgDesiredRange = appBasedDeployConfig.DeploymentConfigExtensions[0].AvgDesiredRange;
appBasedDeployConfig.DeploymentConfigExtensions[1].AvgEndProfile = appBasedDeployConfig.DeploymentConfigExtensions[0].AvgEndProfile;
appBasedDeployConfig.DeploymentConfigExtensions[1].AvgMeasurementLoad = appBasedDeployConfig.DeploymentConfigExtensions[0].AvgMeasurementLoad;
appBasedDeployConfig.DeploymentConfigExtensions[1].AvgMeasurementLoadTick = appBasedDeployConfig.DeploymentConfigExtensions[0].AvgMeasurementLoadTick;
appBasedDeployConfig.DeploymentConfigExtensions[1].DesiredVelocityRange = appBasedDeployConfig.DeploymentConfigExtensions[0].DesiredVelocityRange;
appBasedDeployConfig.DeploymentConfigExtensions[1].DistanceToBottom = appBasedDeployConfig.DeploymentConfigExtensions[0].DistanceToBottom;
appBasedDeployConfig.DeploymentConfigExtensions[1].DistanceToSurface = appBasedDeployConfig.DeploymentConfigExtensions[0].DistanceToSurface;
}
else if (fineProfileApplication[0] == coarseProfileApplication[0])
{
if (appBasedDeployConfig.DeploymentConfig.PlanConfig[0].ProfileEnabled && appBasedDeployConfig.DeploymentConfig.PlanConfig[1].ProfileEnabled)
{
appBasedDeployConfig.DeploymentConfig.PlanConfig[1].CurrentProfileDepthInterval = appBasedDeployConfig.DeploymentConfig.PlanConfig[0].CurrentProfileDepthInterval;
appBasedDeployConfig.DeploymentConfig.PlanConfig[1].ProfileInterval = appBasedDeployConfig.DeploymentConfig.PlanConfig[0].ProfileInterval;
// ProfileConfig is cloned whole here, but the BT, TmAvg and TmBottomTrack entries are left as they
// were, unlike in the bottom-track branch.
appBasedDeployConfig.DeploymentConfig.ProfileConfig[1] = (ProfileConfig)appBasedDeployConfig.DeploymentConfig.ProfileConfig[0].Clone();
appBasedDeployConfig.DeploymentConfigExtensions[1].AIStep = appBasedDeployConfig.DeploymentConfigExtensions[0].AIStep;
appBasedDeployConfig.DeploymentConfigExtensions[1].AvgAutoMeasurementLoad = appBasedDeployConfig.DeploymentConfigExtensions[0].AvgAutoMeasurementLoad;
appBasedDeployConfig.DeploymentConfigExtensions[1].AvgDesiredRange = appBasedDeployConfig.DeploymentConfigExtensions[0].AvgDesiredRange;
appBasedDeployConfig.DeploymentConfigExtensions[1].AvgEndProfile = appBasedDeployConfig.DeploymentConfigExtensions[0].AvgEndProfile;
appBasedDeployConfig.DeploymentConfigExtensions[1].AvgMeasurementLoad = appBasedDeployConfig.DeploymentConfigExtensions[0].AvgMeasurementLoad;
appBasedDeployConfig.DeploymentConfigExtensions[1].AvgMeasurementLoadTick = appBasedDeployConfig.DeploymentConfigExtensions[0].AvgMeasurementLoadTick;
appBasedDeployConfig.DeploymentConfigExtensions[1].DesiredVelocityRange = appBasedDeployConfig.DeploymentConfigExtensions[0].DesiredVelocityRange;
appBasedDeployConfig.DeploymentConfigExtensions[1].DistanceToBottom = appBasedDeployConfig.DeploymentConfigExtensions[0].DistanceToBottom;
appBasedDeployConfig.DeploymentConfigExtensions[1].DistanceToSurface = appBasedDeployConfig.DeploymentConfigExtensions[0].DistanceToSurface;
}
}
}

/// <summary>
/// Handles every notification the mediator delivers; message, source and args are ignored. The
/// order matters. The alternate copy and the option refreshes run first, so the per-plan pass sees
/// plan 1 already mirrored and fresh ValidBurstIntervals. The cross-plan pass runs last because it
/// reads intervals and sample counts the per-plan pass has just clamped.
/// </summary>
public void MessageNotification(string message, object source, object args)
{
CopyAvgToAlternate();
UpdateAverageOptions(appBasedDeployConfig.DeploymentConfig);
UpdateBurstOptions(appBasedDeployConfig.DeploymentConfig);
UpdateConcurrentOptions(appBasedDeployConfig.DeploymentConfig);
UpdateAlternatingOptions(appBasedDeployConfig.DeploymentConfig);

// The loop bound comes from PlanConfig. ApplicationConfig, ProfileConfig, TmAvgConfig and
// DeploymentConfigExtensions are indexed with the same i and must have at least as many entries.
for (int i = 0; i < appBasedDeployConfig.DeploymentConfig.PlanConfig.Count(); i++)
{
if (appBasedDeployConfig.DeploymentConfig.PlanConfig[i].ProfileEnabled)
{
// A null BurstConfig array yields null here, but the array is not length-checked.
// EchoSounderConfig is checked for both null and length, and yields null when short.
var burstConfig = appBasedDeployConfig.DeploymentConfig.BurstConfig?[i];
var echoSounderConfig = appBasedDeployConfig.DeploymentConfig.EchoSounderConfig?.Length > i ? appBasedDeployConfig.DeploymentConfig.EchoSounderConfig[i] : null;
// The resolver is fetched by the plan's application and index, so each plan is clamped against
// limits for its own application.
ProcessAvgConfig(appBasedDeployConfig.ApplicationConfig[i].Application,
appBasedDeployConfig.DeploymentConfig.PlanConfig[i],
appBasedDeployConfig.DeploymentConfig.ProfileConfig[i],
burstConfig,
echoSounderConfig,
appBasedDeployConfig.DeploymentConfig.TmAvgConfig[i],
appBasedDeployConfig.DeploymentConfigExtensions[i],
modelFactory.Get(appBasedDeployConfig.ApplicationConfig[i].Application, i));
}

// Burst processing indexes BurstConfig[i] directly, so a plan with BurstEnabled needs a
// BurstConfig array covering it. The optional sub-configs are passed as null when their array is
// absent or too short.
if (appBasedDeployConfig.DeploymentConfig.PlanConfig[i].BurstEnabled)
{
BurstHrConfig? burstHrConfig = null;
if (appBasedDeployConfig.DeploymentConfig.BurstHrConfig != null && appBasedDeployConfig.DeploymentConfig.BurstHrConfig.Length > i)
{
burstHrConfig = appBasedDeployConfig.DeploymentConfig.BurstHrConfig[i];
}

EchoSounderConfig? echoSounderConfig = null;
if (appBasedDeployConfig.DeploymentConfig.EchoSounderConfig != null && appBasedDeployConfig.DeploymentConfig.EchoSounderConfig.Length > i)
{
echoSounderConfig = appBasedDeployConfig.DeploymentConfig.EchoSounderConfig[i];
}

WaveProcessingConfig? waveProcessingConfig = null;
if (appBasedDeployConfig.DeploymentConfig.WaveProcessingConfig != null && appBasedDeployConfig.DeploymentConfig.WaveProcessingConfig.Length > i)
{
waveProcessingConfig = appBasedDeployConfig.DeploymentConfig.WaveProcessingConfig[i];
}

ProcessBurstConfig(appBasedDeployConfig.ApplicationConfig[i].Application,
appBasedDeployConfig.DeploymentConfig.PlanConfig[i],
appBasedDeployConfig.DeploymentConfig.BurstConfig[i],
burstHrConfig,
echoSounderConfig,
waveProcessingConfig,
appBasedDeployConfig.DeploymentConfigExtensions[i],
modelFactory.Get(appBasedDeployConfig.ApplicationConfig[i].Application, i));

// High-resolution settings are processed only when the burst asks for HR on either beam set and
// this plan has an HR config.
if ((appBasedDeployConfig.DeploymentConfig.BurstConfig[i].HighResolution ||
appBasedDeployConfig.DeploymentConfig.BurstConfig[i].HighResolution5) &&
burstHrConfig != null)
{
ProcessBurstHrConfig(appBasedDeployConfig.ApplicationConfig[i].Application,
appBasedDeployConfig.DeploymentConfig.PlanConfig[i],
burstHrConfig,
appBasedDeployConfig.DeploymentConfigExtensions[i],
modelFactory.Get(appBasedDeployConfig.ApplicationConfig[i].Application, i));
}

// Runs after ProcessBurstConfig because the echo-sounder raw recording ranges take the burst
// SamplingRate, clamped there, as their minimum.
if (appBasedDeployConfig.DeploymentConfig.BurstConfig[i].EchoSounder && echoSounderConfig != null)
{
ProcessEchoSounderConfig(appBasedDeployConfig.ApplicationConfig[i].Application,
appBasedDeployConfig.DeploymentConfig.PlanConfig[i],
appBasedDeployConfig.DeploymentConfig.BurstConfig[i],
echoSounderConfig,
appBasedDeployConfig.DeploymentConfigExtensions[i],
modelFactory.Get(appBasedDeployConfig.ApplicationConfig[i].Application, i));
}
}
}

// Cross-plan rules run only when plan 1 is enabled, and at most one branch applies: the first
// matching test wins. The fine/coarse test uses exact equality while the others use HasFlag, so an
// application carrying extra flags can still match a later branch.
if (appBasedDeployConfig.ApplicationConfig[1].Enabled)
{
if (appBasedDeployConfig.ApplicationConfig[0].Application == Application.AvgFine && appBasedDeployConfig.ApplicationConfig[1].Application == Application.AvgCoarse)
{
// ProcessFineCoarseConfig must come first. It bounds the fine ProfileInterval and the coarse
// AverageInterval, and Calculate then uses both to derive the coarse interval and the run and idle
// times.
ProcessFineCoarseConfig(appBasedDeployConfig.DeploymentConfig,
appBasedDeployConfig.DeploymentConfigExtensions[1],
modelFactory.Get(appBasedDeployConfig.ApplicationConfig[0].Application, 0),
modelFactory.Get(appBasedDeployConfig.ApplicationConfig[1].Application, 1));

// Calculate takes the config by ref, so a local is passed in and assigned back afterwards.
var deploymentConfig = appBasedDeployConfig.DeploymentConfig;

Calculate(appBasedDeployConfig.AlternatingRatio,
ref deploymentConfig,
modelFactory.Get(appBasedDeployConfig.ApplicationConfig[0].Application, 0),
modelFactory.Get(appBasedDeployConfig.ApplicationConfig[1].Application, 1));

appBasedDeployConfig.DeploymentConfig = deploymentConfig;
}
else if (appBasedDeployConfig.ApplicationConfig[0].Application.HasFlag(Application.Avg)
&& appBasedDeployConfig.ApplicationConfig[0].Application.HasFlag(Application.BurstVerticalBeam)
&& appBasedDeployConfig.ApplicationConfig[1].Application.HasFlag(Application.Avg)
&& appBasedDeployConfig.ApplicationConfig[1].Application.HasFlag(Application.BurstWaves))
{
// tide false: plan 0's burst time budget is the shorter burst interval minus plan 1's burst
// duration and both idle times.
ProcessAltAvgBurstWaveConfig(appBasedDeployConfig.DeploymentConfig,
appBasedDeployConfig.AlternatingRatio,
modelFactory.Get(appBasedDeployConfig.ApplicationConfig[0].Application, 0),
modelFactory.Get(appBasedDeployConfig.ApplicationConfig[1].Application, 1),
false);
}
else if (appBasedDeployConfig.ApplicationConfig[0].Application.HasFlag(Application.Avg) && appBasedDeployConfig.ApplicationConfig[0].Application.HasFlag(Application.BurstTide) &&
appBasedDeployConfig.ApplicationConfig[1].Application.HasFlag(Application.Avg) && appBasedDeployConfig.ApplicationConfig[1].Application.HasFlag(Application.BurstWaves))
{
// Same processing with tide true: the budget becomes plan 1's burst duration modulo plan 0's burst
// interval.
ProcessAltAvgBurstWaveConfig(appBasedDeployConfig.DeploymentConfig,
appBasedDeployConfig.AlternatingRatio,
modelFactory.Get(appBasedDeployConfig.ApplicationConfig[0].Application, 0),
modelFactory.Get(appBasedDeployConfig.ApplicationConfig[1].Application, 1),
true);
}
else if (appBasedDeployConfig.ApplicationConfig[0].Application.HasFlag(Application.AvgBottomTrack) && appBasedDeployConfig.ApplicationConfig[1].Application.HasFlag(Application.AvgBottomTrack))
{
// AlternatingRatio is not passed here; ProcessAltAvgBottomTrackConfig resets it to one-to-one
// itself.
ProcessAltAvgBottomTrackConfig(
appBasedDeployConfig.DeploymentConfig,
appBasedDeployConfig.DeploymentConfigExtensions[1],
modelFactory.Get(appBasedDeployConfig.ApplicationConfig[0].Application, 0),
modelFactory.Get(appBasedDeployConfig.ApplicationConfig[1].Application, 1));
}
else if (appBasedDeployConfig.ApplicationConfig[0].Application.HasFlag(Application.BurstWaves) && appBasedDeployConfig.ApplicationConfig[1].Application.HasFlag(Application.BurstAltimeter))
{
// Waves on plan 0 with altimeter on plan 1: the altimeter burst fills whatever the wave burst
// leaves of the shared burst interval.
ProcessAltWavesAltimeterConfig(appBasedDeployConfig.DeploymentConfig,
appBasedDeployConfig.AlternatingRatio,
modelFactory.Get(appBasedDeployConfig.ApplicationConfig[0].Application, 0),
modelFactory.Get(appBasedDeployConfig.ApplicationConfig[1].Application, 1));
}
}

// Sent after every pass, with this processor as source, so view models reread the values changed
// above.
Mediator.NotifyColleagues("UpdateViewModel", null, this);
}

/// <summary>
/// Clamps value into [Min, Max]. Example: range 10..600 turns 7 into 10 and 900 into 600. The Min
/// test comes first, so for a range whose Min exceeds Max, such as 10..5, a value of 7 returns 10
/// and 12 returns 5. This matters for ranges assembled from computed bounds.
/// </summary>
private T AdjustByMinMax<T>(T value, GenericRange<T> range)
where T : IComparable<T>
{
T minValue = range.Min;
T maxValue = range.Max;

if (value.IsLessThan(minValue))
{
return minValue;
}

if (value.IsGreaterThan(maxValue))
{
return maxValue;
}

return value;
}

/// <summary>
/// Picks from a list rather than clamping to a range: a listed value is kept, and any other value
/// becomes the list's last element. Example: options 1, 2, 4, 8 turn 3 into 8. An empty list makes
/// Last throw.
/// </summary>
private T AdjustByMinMax<T>(T value, List<T> valueOptionList)
where T : IComparable<T>
{
if (valueOptionList.Contains(value))
{
return value;
}

return valueOptionList.Last();
}

/// <summary>
/// Back-fills the average measurement load only when it looks unset: manual load mode, load and
/// tick both near zero, and a positive ping count. The load is the stored NPings as a percentage of
/// the most pings that fit the current averaging setup. For example, 30 pings out of 120 possible
/// gives 25.
/// </summary>
private void CheckAvgConsistency(DeploymentConfig deploymentConfig, int idx, DeploymentConfigExtension deploymentConfigExtension)
{
PlanConfig planConfig = deploymentConfig.PlanConfig[idx];
ProfileConfig profileConfig = deploymentConfig.ProfileConfig[idx];
bool upLooking = appBasedDeployConfig.ApplicationConfig[idx].Orientation == Orientation.UpLooking;

int nechograms = 0;
bool pulsecomp = false;
// The echogram count and pulse compression feed the ping budget only when this plan's burst is set
// to echo sounder; otherwise they stay 0 and false.
if (deploymentConfig.BurstConfig != null && deploymentConfig.BurstConfig[idx].EchoSounder && deploymentConfig.EchoSounderConfig != null)
{
var echoSounderConfig = deploymentConfig.EchoSounderConfig[idx];
nechograms = echoSounderConfig?.NEchograms ?? 0;
pulsecomp = echoSounderConfig?.PulseCompEnabled ?? false;
}

if (!deploymentConfigExtension.AvgAutoMeasurementLoad && deploymentConfigExtension.AvgMeasurementLoad < 0.001 &&
deploymentConfigExtension.AvgMeasurementLoadTick < 0.001 && profileConfig.NPings > 0)
{
ushort npingsMin = (ushort)Math.Max(BBPShared.CalcMinPingsAI(profileConfig.AverageInterval), 1);
ushort npingsPossible = (ushort)BBPShared.CalcMaxPingsAI(planConfig.Frequency,
profileConfig.AverageInterval,
profileConfig.CellSize,
profileConfig.NCells,
profileConfig.BlankingDistance,
Convert.ToInt32(profileConfig.MultiplexorSelection),
profileConfig.NBeams,
profileConfig.Altimeter,
profileConfig.IceTrack,
planConfig.BurstEnabled,
nechograms,
pulsecomp,
upLooking);

deploymentConfigExtension.AvgMeasurementLoad = 100f * profileConfig.NPings / npingsPossible;
}
}

/// <summary>
/// Burst counterpart of CheckAvgConsistency, with the same unset test applied to the burst load
/// fields. The optional HR and echo-sounder configs may be null and then contribute 0 processing
/// and 0 echograms.
/// </summary>
private void CheckBurstConsistency(PlanConfig planConfig,
BurstConfig burstConfig,
BurstHrConfig burstHrConfig,
EchoSounderConfig echoSounderConfig,
DeploymentConfigExtension deploymentConfigExtension)
{
if (!deploymentConfigExtension.BurstAutoMeasurementLoad && deploymentConfigExtension.BurstMeasurementLoad < 0.001 &&
deploymentConfigExtension.BurstMeasurementLoadTick < 0.001 && burstConfig.NPings > 0)
{
int frequency = planConfig.Frequency;
float samplingRate = burstConfig.SamplingRate;
ushort numBeams = burstConfig.NBeams;
bool profile = planConfig.ProfileEnabled;
bool altimeter = burstConfig.Altimeter;
bool bt = burstConfig.BottomTrack;
bool high = burstConfig.HighResolution;
bool high5 = burstConfig.HighResolution5;
int processing = (int)(burstHrConfig?.Processing ?? 0);
int nEchogram = echoSounderConfig != null ? echoSounderConfig.NEchograms : 0;

ushort npingsPossible = (ushort)BBPShared.CalcMaxPingsBurst(frequency,
samplingRate,
numBeams,
profile,
altimeter,
bt,
high,
high5,
processing,
nEchogram);

// A zero ping budget would make the percentage divide by zero, so the load is reported as full,
// 100, instead.
if (npingsPossible != 0)
{
deploymentConfigExtension.BurstMeasurementLoad = 100f * burstConfig.NPings / npingsPossible;
}
else
{
deploymentConfigExtension.BurstMeasurementLoad = 100f;
}
}
}

/// <summary>
/// Runs once, from the constructor. It walks every plan and back-fills average and burst loads for
/// the sections enabled on it, building the optional burst sub-configs the same way
/// MessageNotification does.
/// </summary>
private void CheckConsistency()
{
for (int i = 0; i < appBasedDeployConfig.DeploymentConfig.PlanConfig.Count(); i++)
{
if (appBasedDeployConfig.DeploymentConfig.PlanConfig[i].ProfileEnabled)
{
CheckAvgConsistency(appBasedDeployConfig.DeploymentConfig, i, appBasedDeployConfig.DeploymentConfigExtensions[i]);

}

if (appBasedDeployConfig.DeploymentConfig.PlanConfig[i].BurstEnabled)
{
BurstHrConfig? burstHrConfig = null;
if (appBasedDeployConfig.DeploymentConfig.BurstHrConfig != null && appBasedDeployConfig.DeploymentConfig.BurstHrConfig.Length > i)
{
burstHrConfig = appBasedDeployConfig.DeploymentConfig.BurstHrConfig[i];
}

EchoSounderConfig? echoSounderConfig = null;
if (appBasedDeployConfig.DeploymentConfig.EchoSounderConfig != null &&
appBasedDeployConfig.DeploymentConfig.EchoSounderConfig.Length > i)
{
echoSounderConfig = appBasedDeployConfig.DeploymentConfig.EchoSounderConfig[i];
}

CheckBurstConsistency(appBasedDeployConfig.DeploymentConfig.PlanConfig[i],
appBasedDeployConfig.DeploymentConfig.BurstConfig[i],
burstHrConfig,
echoSounderConfig,
appBasedDeployConfig.DeploymentConfigExtensions[i]);
}
}
}

/// <summary>
/// Bounds the fine plan's ProfileInterval so one fine average, the shortest coarse average and both
/// minimum idle times fit inside it. It then limits the coarse AverageInterval to what is left of
/// that interval.
/// </summary>
private void ProcessFineCoarseConfig(
DeploymentConfig deploymentConfig,
DeploymentConfigExtension deploymentConfigExtension,
DeployConfigConditionResolver fineConditionResolver,
DeployConfigConditionResolver coarseConditionResolver)
{
var finePlanConfig = deploymentConfig.PlanConfig[0];
var coarsePlanConfig = deploymentConfig.PlanConfig[1];
var fineProfileConfig = deploymentConfig.ProfileConfig[0];
var coarseProfileConfig = deploymentConfig.ProfileConfig[1];

var coarseAiRange = coarseConditionResolver.GetRange(() => coarseProfileConfig.AverageInterval);
var fineIdleTimeRange = fineConditionResolver.GetRange(() => deploymentConfig.AlternateConfig.PlanIdleTime);
var fineIdleTime1Range = fineConditionResolver.GetRange(() => deploymentConfig.AlternateConfig.Plan1IdleTime);
var fineIdleTimeMin = fineIdleTimeRange.Min;
var fineIdleTime1Min = fineIdleTime1Range.Min;

// The upper bound for the fine interval shrinks as the alternation ratio grows and uses integer
// division: ratio 4 gives 7200 / 4 = 1800, and ratio 7 gives 1028.
var max = (ushort)(7200 / appBasedDeployConfig.AlternatingRatio[0]);
// The lower bound is the larger of the packing sum and the resolver's own minimum. Example: fine
// AI 60, coarse AI minimum 10 and idle minima 2 and 2 give 74; with a resolver minimum of 30 and
// ratio 4 the range becomes 74..1800.
fineConditionResolver.PutDynamicRange(() => finePlanConfig.ProfileInterval, new GenericRange<ushort>((ushort)Math.Max(fineProfileConfig.AverageInterval +
coarseAiRange.Min +
fineIdleTimeMin +
fineIdleTime1Min,
fineConditionResolver.GetRange(() => finePlanConfig.ProfileInterval).Min),
max));

// Clamped against the range just put, so the stored fine interval now satisfies the packing rule.
finePlanConfig.ProfileInterval = AdjustByMinMax(finePlanConfig.ProfileInterval,
fineConditionResolver.GetRange(() => finePlanConfig.ProfileInterval));

// The coarse AI may use what remains of the fine interval after the fine average and idle minima,
// capped by the coarse resolver's maximum and rounded down to a multiple of plan 1's AIStep.
// Example: interval 300, fine AI 60 and idle 2 and 2 leave 236; with cap 600 and step 20 that
// floors to 220.
var maxAI = (ushort)Math.Min(finePlanConfig.ProfileInterval - (fineProfileConfig.AverageInterval + fineIdleTimeMin + fineIdleTime1Min),
coarseAiRange.Max);
maxAI = (ushort)(Math.Floor((float)maxAI / (float)deploymentConfigExtension.AIStep) * deploymentConfigExtension.AIStep);

coarseConditionResolver.UpdateDynamicRange(() => coarseProfileConfig.AverageInterval, new GenericRange<ushort>(0, maxAI));
// The current coarse AI is floored to the same step before clamping into 0..maxAI, so 237 with
// step 20 becomes 220.
ushort orginalCourseAI = (ushort)(Math.Floor((float)coarseProfileConfig.AverageInterval / (float)deploymentConfigExtension.AIStep) *
deploymentConfigExtension.AIStep);

coarseProfileConfig.AverageInterval = AdjustByMinMax(orginalCourseAI, coarseConditionResolver.GetRange(() => coarseProfileConfig.AverageInterval));
}

/// <summary>
/// Derives the alternation timing from the fine plan. The coarse ProfileInterval is the fine
/// interval times alternatingRatio[0]. The fine run time covers ratio−1 full fine intervals plus
/// one fine average, the coarse run time is the coarse average, and the rest of one fine interval
/// is split between the two idle times. All four run and idle ranges are read from the fine
/// resolver.
/// </summary>
public void Calculate(int[] alternatingRatio, ref DeploymentConfig deploymentConfig, DeployConfigConditionResolver fineConditionResolver, DeployConfigConditionResolver coarseConditionResolver)
{
int fineIdx = 0;
int coarseIdx = 1;

var finePlanConfig = deploymentConfig.PlanConfig[fineIdx];
var coarsePlanConfig = deploymentConfig.PlanConfig[coarseIdx];
var fineProfileConfig = deploymentConfig.ProfileConfig[fineIdx];
var coarseProfileConfig = deploymentConfig.ProfileConfig[coarseIdx];
var alternateConfig = deploymentConfig.AlternateConfig;

var fineRunTimeRange = fineConditionResolver.GetRange(() => alternateConfig.PlanRunTime);
var fineIdleTimeRange = fineConditionResolver.GetRange(() => alternateConfig.PlanIdleTime);
var fine1RunTimeRange = fineConditionResolver.GetRange(() => alternateConfig.Plan1RunTime);
var fine1IdleTimeRange = fineConditionResolver.GetRange(() => alternateConfig.Plan1IdleTime);

// Example: fine interval 300 and ratio 4 give a coarse interval of 1200.
coarsePlanConfig.ProfileInterval = (ushort)(finePlanConfig.ProfileInterval * alternatingRatio[fineIdx]);

// With fine AI 60 and coarse AI 120 this gives PlanRunTime 3 × 300 + 60 = 960 and Plan1RunTime
// 120, before clamping.
deploymentConfig.AlternateConfig.PlanRunTime =
(alternatingRatio[fineIdx] - 1) * finePlanConfig.ProfileInterval + fineProfileConfig.AverageInterval;
deploymentConfig.AlternateConfig.Plan1RunTime = coarseProfileConfig.AverageInterval;

alternateConfig.PlanRunTime = AdjustByMinMax(alternateConfig.PlanRunTime, fineRunTimeRange);
alternateConfig.Plan1RunTime = AdjustByMinMax(alternateConfig.Plan1RunTime, fine1RunTimeRange);

// Available idle time is one fine interval minus both averages: 300 − (60 + 120) = 120 in the
// running example.
int availableIdleTime = finePlanConfig.ProfileInterval - (fineProfileConfig.AverageInterval + coarseProfileConfig.AverageInterval);

int idleTimeAdjUnitSec = fineIdleTimeRange.Min;

bool adjusted = false;
// When the coarse interval is a multiple of 10, the fine idle time is PlanRunTime modulo 10,
// raised by 10 if it is below the minimum idle unit. It is used only if the coarse idle still gets
// at least that unit. Example: PlanRunTime 960 and unit 2 give 0, raised to 10; since 120 − 2 ≥
// 10, the idle times are 10 and 110, and 960 + 10 + 120 + 110 equals the 1200 coarse interval.
if (coarsePlanConfig.ProfileInterval % 10 == 0)
{
int mod = deploymentConfig.AlternateConfig.PlanRunTime % 10;
if (mod < idleTimeAdjUnitSec)
{
mod += 10;
}

if (availableIdleTime - idleTimeAdjUnitSec >= mod)
{
alternateConfig.PlanIdleTime = mod;
alternateConfig.Plan1IdleTime = availableIdleTime - mod;
adjusted = true;
}
}

// Fallback: the coarse idle gets the minimum unit and the fine idle takes the remainder, e.g. 2
// and 118 when 120 is available.
if (!adjusted)
{
alternateConfig.Plan1IdleTime = idleTimeAdjUnitSec;
alternateConfig.PlanIdleTime = availableIdleTime - alternateConfig.Plan1IdleTime;
}

// Pins the coarse ProfileInterval range to its computed value, so the coarse resolver offers no
// other choice.
coarseConditionResolver.PutDynamicRange(() => coarsePlanConfig.ProfileInterval,
new GenericRange<ushort>(coarsePlanConfig.ProfileInterval, coarsePlanConfig.ProfileInterval));
}

/// <summary>
/// Bottom-track alternation runs one-to-one. Both idle times start at 10 and are clamped, and both
/// run times equal the slow plan's ProfileInterval after clamping. It also sets the
/// averaging-section flags for each plan that has a TmAvg config. All ranges come from the slow
/// resolver.
/// </summary>
private void ProcessAltAvgBottomTrackConfig(
DeploymentConfig deploymentConfig,
DeploymentConfigExtension deploymentConfigExtension,
DeployConfigConditionResolver slowConditionResolver,
DeployConfigConditionResolver fastConditionResolver)
{
var slowPlanConfig = deploymentConfig.PlanConfig[0];
var fastPlanConfig = deploymentConfig.PlanConfig[1];
var slowProfileConfig = deploymentConfig.ProfileConfig[0];
var fastProfileConfig = deploymentConfig.ProfileConfig[1];
var slowTmAvgConfig = deploymentConfig.TmAvgConfig[0];
var fastTmAvgConfig = deploymentConfig.TmAvgConfig[1];
var alternateConfig = deploymentConfig.AlternateConfig;

var slowRunTimeRange = slowConditionResolver.GetRange(() => alternateConfig.PlanRunTime);
var slowIdleTimeRange = slowConditionResolver.GetRange(() => alternateConfig.PlanIdleTime);
var slow1RunTimeRange = slowConditionResolver.GetRange(() => alternateConfig.Plan1RunTime);
var slow1IdleTimeRange = slowConditionResolver.GetRange(() => alternateConfig.Plan1IdleTime);

// Replaces the ratio array itself, so later reads of AlternatingRatio see 1 and 1 whatever was
// chosen before.
appBasedDeployConfig.AlternatingRatio = new int[2] { 1, 1 };

// 10 is the starting idle time; the clamp moves it into the resolver's idle range when 10 lies
// outside it.
alternateConfig.PlanIdleTime = 10;
alternateConfig.Plan1IdleTime = 10;
alternateConfig.PlanIdleTime = AdjustByMinMax(alternateConfig.PlanIdleTime, slowIdleTimeRange);
alternateConfig.Plan1IdleTime = AdjustByMinMax(alternateConfig.Plan1IdleTime, slow1IdleTimeRange);

alternateConfig.PlanRunTime = slowPlanConfig.ProfileInterval;
alternateConfig.Plan1RunTime = slowPlanConfig.ProfileInterval;
alternateConfig.PlanRunTime = AdjustByMinMax(alternateConfig.PlanRunTime, slowRunTimeRange);
alternateConfig.Plan1RunTime = AdjustByMinMax(alternateConfig.Plan1RunTime, slow1RunTimeRange);

// Bin mapping is enabled only when the section is on, an AHRS is installed and the slow profile
// uses ENU coordinates; tilt stays enabled and percent-good stays off.
if (slowTmAvgConfig != null)
{
slowTmAvgConfig.TiltDisabled = false;
slowTmAvgConfig.PercentGoodEnabled = false;
slowTmAvgConfig.BinMappingEnabled = slowTmAvgConfig.Enable &&
appBasedDeployConfig.AhrsInstalled &&
slowProfileConfig.CoordSystem == CoordinateSystem.ENU;
}

// Same rule for the fast plan, tested against the fast profile's own coordinate system.
if (fastTmAvgConfig != null)
{
fastTmAvgConfig.TiltDisabled = false;
fastTmAvgConfig.PercentGoodEnabled = false;
fastTmAvgConfig.BinMappingEnabled = fastTmAvgConfig.Enable &&
appBasedDeployConfig.AhrsInstalled &&
fastProfileConfig.CoordSystem == CoordinateSystem.ENU;
}
}

/// <summary>
/// Recomputes the allowed average measurement-load bounds for each profiling plan. The minimum is
/// the smallest allowed ping count as a percentage of the most pings possible; the maximum is fixed
/// at 100.
/// </summary>
private void UpdateAverageOptions(DeploymentConfig deploymentConfig)
{
for (int i = 0; i < deploymentConfig.PlanConfig.Count(); i++)
{
var planCfg = deploymentConfig.PlanConfig[i];
if (deploymentConfig.PlanConfig[i].ProfileEnabled)
{
var profilecfg = deploymentConfig.ProfileConfig[i];

int nechograms = 0;
bool pulsecomp = false;
// Orientation is read from the plan's own application entry here, while the mounting test below
// reads entry 0 for every plan.
bool upLooking = appBasedDeployConfig.ApplicationConfig[i].Orientation == Orientation.UpLooking;
if (deploymentConfig.BurstConfig != null && deploymentConfig.BurstConfig[i].EchoSounder && deploymentConfig.EchoSounderConfig != null)
{
var echoSounderConfig = deploymentConfig.EchoSounderConfig[i];
nechograms = echoSounderConfig?.NEchograms ?? 0;
pulsecomp = echoSounderConfig?.PulseCompEnabled ?? false;
}

var npingsMin = (ushort)Math.Max(BBPShared.CalcMinPingsAI(profilecfg.AverageInterval), 1);
var npingsPossible = (ushort)BBPShared.CalcMaxPingsAI(planCfg.Frequency,
profilecfg.AverageInterval,
profilecfg.CellSize,
profilecfg.NCells,
profilecfg.BlankingDistance,
Convert.ToInt32(profilecfg.MultiplexorSelection),
profilecfg.NBeams,
profilecfg.Altimeter,
profilecfg.IceTrack,
planCfg.BurstEnabled,
nechograms,
pulsecomp,
upLooking);

// For surface-buoy mounting, the minimum ping count steps up in whole averaging intervals from
// min(possible, AI) while the next step stays within both the velocity-based count and the
// possible maximum. Example: AI 60, 400 possible and velocity-based 250 give 60, 120, 180, 240,
// stopping because 300 exceeds 250.
if (appBasedDeployConfig.ApplicationConfig[0].Mounting == Mounting.SurfaceBuoy)
{
var npingsNoShareAI = (ushort)BBPShared.CalcNpings(profilecfg.CellSize, profilecfg.VelocityRange, 0.015f, profilecfg.BandwidthSelection == Bandwidth.BROAD, 20.0f, planCfg.Frequency, 1500, profilecfg.NBeams);
var npingsMinNoShareAI = Math.Min(npingsPossible, profilecfg.AverageInterval);

while (npingsMinNoShareAI + profilecfg.AverageInterval <= Math.Min(npingsNoShareAI, npingsPossible))
{
npingsMinNoShareAI += profilecfg.AverageInterval;
}

npingsMin = npingsMinNoShareAI;
}

// Example: 240 of 400 possible gives a minimum load of 60.
appBasedDeployConfig.DeploymentConfigExtensions[i].MinAvgMeasurementLoad = 100f * npingsMin / npingsPossible;
appBasedDeployConfig.DeploymentConfigExtensions[i].MaxAvgMeasurementLoad = 100f;
}
}
}

/// <summary>
/// Refreshes ValidBurstIntervals only for plans with burst on, a BurstConfig array and the echo
/// sounder selected; other plans keep whatever list they already had.
/// </summary>
private void UpdateBurstOptions(DeploymentConfig deploymentConfig)
{
for (int i = 0; i < deploymentConfig.PlanConfig.Count(); i++)
{
var planCfg = deploymentConfig.PlanConfig[i];
if (deploymentConfig.PlanConfig[i].BurstEnabled && deploymentConfig.BurstConfig != null)
{
if (deploymentConfig.BurstConfig[i].EchoSounder && deploymentConfig.EchoSounderConfig != null && deploymentConfig.EchoSounderConfig != null)
{
var echoSounderConfig = deploymentConfig.EchoSounderConfig[i];
int nechograms = echoSounderConfig?.NEchograms ?? 0;
bool pulsecomp = echoSounderConfig?.PulseCompEnabled ?? false;

int avgInterval = 0;
// When the plan also profiles, the minimum averaging interval is computed with fixed cell
// arguments rather than the plan's own cell settings; without profiling it stays 0.
if (deploymentConfig.PlanConfig[i].ProfileEnabled)
{
var profilecfg = deploymentConfig.ProfileConfig[i];
avgInterval = (ushort)BBPShared.CalcMinAI(planCfg.Frequency,
5,
10,
5,
Convert.ToInt32(profilecfg.MultiplexorSelection),
profilecfg.NBeams,
profilecfg.Altimeter,
profilecfg.IceTrack,
planCfg.BurstEnabled,
nechograms,
pulsecomp);
}

// ProcessBurstConfig later swaps a burst interval missing from this list for the list's first
// entry on Signature100 echo-sounder plans.
List<ushort> validBI = BBPShared.GetValidMiBurst(planCfg.Frequency, avgInterval, nechograms, pulsecomp);
appBasedDeployConfig.DeploymentConfigExtensions[i].ValidBurstIntervals = validBI;
}
}
}
}

/// <summary>
/// For plans running both average and burst, keeps shared settings in step. Wave applications give
/// the burst the profile's power level, and ice applications copy the altimeter window the other
/// way, from burst to profile.
/// </summary>
private void UpdateConcurrentOptions(DeploymentConfig deploymentConfig)
{
for (int i = 0; i < deploymentConfig.PlanConfig.Count(); i++)
{
if (deploymentConfig.PlanConfig[i].ProfileEnabled && deploymentConfig.PlanConfig[i].BurstEnabled)
{
Application profiler = appBasedDeployConfig.ApplicationConfig[i].Application;
if (profiler.HasFlag(Application.BurstWaves) || profiler.HasFlag(Application.BurstWaveHeight) || profiler.HasFlag(Application.BurstWaves5Beams))
{
// For BW, BWH, BW-5: set power level in both config to be the same
deploymentConfig.BurstConfig[i].PowerLevel = deploymentConfig.ProfileConfig[i].PowerLevel;
}

if (profiler.HasFlag(Application.AvgIceThick) && profiler.HasFlag(Application.BurstIceThickness))
{
// Copy IT setting to average section for Ice application
deploymentConfig.ProfileConfig[i].AltimeterStart = deploymentConfig.BurstConfig[i].AltimeterStart;
deploymentConfig.ProfileConfig[i].AltimeterEnd = deploymentConfig.BurstConfig[i].AltimeterEnd;
}
}
}
}

/// <summary>
/// AlternatingOptions is 21600 divided by plan 0's BurstInterval, with 0 replaced by 3600. Integer
/// division: 1800 gives 12, 0 gives 6, 7200 gives 3, and anything above 21600 gives 0.
/// </summary>
private void UpdateAlternatingOptions(DeploymentConfig deploymentConfig)
{
var planCfg = deploymentConfig.PlanConfig[0];
var burstInterval = planCfg.BurstInterval != 0 ? planCfg.BurstInterval : 60 * 60;
appBasedDeployConfig.AlternatingOptions = 6 * 3600 / burstInterval;
}

/// <summary>
/// Alternates an averaging plan with a wave-burst plan. It snaps the shared profile interval to 300
/// or 600 and bounds plan 0's burst interval. Plan 1's burst interval becomes ratio × that interval
/// and its burst is sized to 1024 × SR samples. Plan 0's burst samples are limited to the time left
/// over. The run and idle ranges and plan 0's limits come from conditionResolver; plan 1's come
/// from conditionResolver1.
/// </summary>
private void ProcessAltAvgBurstWaveConfig(DeploymentConfig deploymentConfig,
int[] alternatingRatio,
DeployConfigConditionResolver conditionResolver,
DeployConfigConditionResolver conditionResolver1,
bool tide)
{
var planConfig = deploymentConfig.PlanConfig[0];
var plan1Config = deploymentConfig.PlanConfig[1];
var profileConfig = deploymentConfig.ProfileConfig[0];
var profile1Config = deploymentConfig.ProfileConfig[1];
var burstConfig = deploymentConfig.BurstConfig[0];
var burst1Config = deploymentConfig.BurstConfig[1];
var alternateConfig = deploymentConfig.AlternateConfig;

var runTimeRange = conditionResolver.GetRange(() => alternateConfig.PlanRunTime);
var idleTimeRange = conditionResolver.GetRange(() => alternateConfig.PlanIdleTime);
var run1TimeRange = conditionResolver.GetRange(() => alternateConfig.Plan1RunTime);
var idle1TimeRange = conditionResolver.GetRange(() => alternateConfig.Plan1IdleTime);

alternateConfig.PlanIdleTime = 10;
alternateConfig.Plan1IdleTime = 10;
alternateConfig.PlanIdleTime = AdjustByMinMax(alternateConfig.PlanIdleTime, idleTimeRange);
alternateConfig.Plan1IdleTime = AdjustByMinMax(alternateConfig.Plan1IdleTime, idle1TimeRange);

// Burst interval is limited by profile interval
planConfig.ProfileInterval = planConfig.ProfileInterval < 450 ? (ushort)300 : (ushort)600;
// Intervals below 450 snap to 300 and the rest to 600, so 420 becomes 300 and 450 becomes 600. The
// range is then pinned to 300..600 and plan 1 copies plan 0.
conditionResolver.PutDynamicRange(() => planConfig.ProfileInterval, new GenericRange<ushort>((ushort)300, (ushort)600));
plan1Config.ProfileInterval = planConfig.ProfileInterval;

// Plan 0's burst interval is bounded below by the larger of its profile interval and 1800, and
// above by plan 1's maximum burst interval divided by the ratio, e.g. 36000 / 3 = 12000.
int min = Math.Max((int)planConfig.ProfileInterval, 30 * 60);
int max = (int)Math.Floor((float)conditionResolver1.GetRange(() => plan1Config.BurstInterval).Max / (float)alternatingRatio[0]);
conditionResolver.PutDynamicRange(() => planConfig.BurstInterval, new GenericRange<ushort>((ushort)min, (ushort)max));
planConfig.BurstInterval = AdjustByMinMax(planConfig.BurstInterval, conditionResolver.GetRange(() => planConfig.BurstInterval));

var runTimePlan = alternatingRatio[0] * planConfig.BurstInterval;

// Plan 1's burst duration in seconds, rounded up to whole profile intervals. Example: 2048 samples
// at 2 per second take 1024 s, and with interval 600 that is ceil(1.71) = 2 intervals, 1200 s.
// This reads plan 1's NSamples before it is reset further down, so the reset value only counts
// from the next pass.
var btFastMin = planConfig.ProfileInterval * (int)Math.Ceiling((double)burst1Config.NSamples / burst1Config.SamplingRate / planConfig.ProfileInterval);

// With ratio 3 and burst interval 3600 the cycle is 10800 s: PlanRunTime is 10800 − 1200 − 10 =
// 9590 and Plan1RunTime is 1200 − 10 = 1190, before clamping.
alternateConfig.PlanRunTime = runTimePlan - btFastMin - alternateConfig.PlanIdleTime;
alternateConfig.Plan1RunTime = btFastMin - alternateConfig.Plan1IdleTime;

alternateConfig.PlanRunTime = AdjustByMinMax(alternateConfig.PlanRunTime, runTimeRange);
alternateConfig.Plan1RunTime = AdjustByMinMax(alternateConfig.Plan1RunTime, run1TimeRange);

// Plan 1's burst interval is set to the full cycle, 10800 in the example.
plan1Config.BurstInterval = (ushort)runTimePlan;

// DivRem's out value is the remainder, so the averaging-interval maximum becomes PlanRunTime
// modulo ProfileInterval: 9590 mod 600 = 590.
Math.DivRem(alternateConfig.PlanRunTime, planConfig.ProfileInterval, out int btNBursts);
conditionResolver.UpdateDynamicRange(() => profileConfig.AverageInterval, new GenericRange<ushort>(conditionResolver.GetRange(() => profileConfig.AverageInterval).Min, (ushort)btNBursts));
// Plan 1 takes plan 0's current AverageInterval as it stands; it is not clamped again against the
// updated range here.
profile1Config.AverageInterval = profileConfig.AverageInterval;

// Plan 1's burst interval may not drop below its run time plus idle time, 1190 + 10 = 1200 in the
// example.
conditionResolver1.PutDynamicRange(() => plan1Config.BurstInterval,
new GenericRange<ushort>((ushort)((alternateConfig.Plan1RunTime + alternateConfig.Plan1IdleTime)), conditionResolver1.GetRange(() => plan1Config.BurstInterval).Max));
// Plan 1's burst is fixed at 1024 samples per unit of sampling rate, e.g. 2048 at rate 2, and its
// range is pinned to that value.
burst1Config.NSamples = 1024u * burst1Config.SamplingRate;
conditionResolver1.PutDynamicRange(() => burst1Config.NSamples, new GenericRange<uint>(burst1Config.NSamples, burst1Config.NSamples));

int burst2MaxTime;
// With tide, the budget is plan 1's burst duration modulo plan 0's burst interval, e.g. 1024 mod
// 3600 = 1024. Otherwise it is the shorter burst interval minus that duration and both idle times,
// e.g. 3600 − 1024 − 10 − 10 = 2556.
if (tide)
{
Math.DivRem((int)(burst1Config.NSamples / burst1Config.SamplingRate), (int)planConfig.BurstInterval, out burst2MaxTime);
}
else
{
var burstInt = Math.Min(planConfig.BurstInterval, plan1Config.BurstInterval);
burst2MaxTime = burstInt - (int)(burst1Config.NSamples / burst1Config.SamplingRate) - alternateConfig.PlanIdleTime - alternateConfig.Plan1IdleTime;
}

// The budget in seconds times plan 0's sampling rate becomes the upper bound on its sample count,
// e.g. 2556 × 4 = 10224; the resolver's minimum is kept.
var num2 = burst2MaxTime * burstConfig.SamplingRate;
conditionResolver.PutDynamicRange(() => burstConfig.NSamples,
new GenericRange<uint>(conditionResolver.GetRange(() => burstConfig.NSamples).Min, (uint)num2));
burstConfig.NSamples = AdjustByMinMax(burstConfig.NSamples, conditionResolver.GetRange(() => burstConfig.NSamples));
}

/// <summary>
/// Shares one burst interval between a wave burst on plan 0 and an altimeter burst on plan 1. The
/// wave burst gets the largest power-of-two multiple of 1024 samples that fits after the idle times
/// and an acquisition allowance. The altimeter takes the remaining seconds at the same sampling
/// rate.
/// </summary>
private void ProcessAltWavesAltimeterConfig(DeploymentConfig deploymentConfig,
int[] alternatingRatio,
DeployConfigConditionResolver conditionResolver,
DeployConfigConditionResolver conditionResolver1)
{
var waveConfig = deploymentConfig.PlanConfig[0];
var altimeterConfig = deploymentConfig.PlanConfig[1];
var waveBurstConfig = deploymentConfig.BurstConfig[0];
var altimeterBurstConfig = deploymentConfig.BurstConfig[1];
var alternateConfig = deploymentConfig.AlternateConfig;

var runTimeRange = conditionResolver.GetRange(() => alternateConfig.PlanRunTime);
var idleTimeRange = conditionResolver.GetRange(() => alternateConfig.PlanIdleTime);
var run1TimeRange = conditionResolver.GetRange(() => alternateConfig.Plan1RunTime);
var idle1TimeRange = conditionResolver.GetRange(() => alternateConfig.Plan1IdleTime);
var samplesRange = conditionResolver.GetRange(() => waveBurstConfig.NSamples);

alternateConfig.PlanIdleTime = 10;
alternateConfig.Plan1IdleTime = 10;
alternateConfig.PlanIdleTime = AdjustByMinMax(alternateConfig.PlanIdleTime, idleTimeRange);
alternateConfig.Plan1IdleTime = AdjustByMinMax(alternateConfig.Plan1IdleTime, idle1TimeRange);

var idleTotal = alternateConfig.PlanIdleTime + alternateConfig.Plan1IdleTime;

// The altimeter plan copies the wave plan's burst interval and sampling rate before anything is
// sized from them.
altimeterConfig.BurstInterval = waveConfig.BurstInterval;
altimeterBurstConfig.SamplingRate = waveBurstConfig.SamplingRate;

// Calculate RxTime if RTC powerdowns in between bursts
var acqTig = (ushort)(16 / altimeterBurstConfig.SamplingRate);

// Example: burst interval 3600, idle 10 + 10 and SR 4 give an allowance of 16 / 4 = 4 s, leaving
// 3576 s or 14304 samples. 14304 / 1024 = 13 in integer division and floor(log2 13) = 3, so the
// maximum is 1024 × 8 = 8192.
var btFastTime = waveConfig.BurstInterval - idleTotal - acqTig;
var btFastMax = btFastTime * waveBurstConfig.SamplingRate;
btFastMax = 1024 * (int)Math.Pow(2, (int)Math.Log(btFastMax / 1024, 2));
conditionResolver.PutDynamicRange(() => waveBurstConfig.NSamples, new GenericRange<uint>(conditionResolver.GetRange(() => waveBurstConfig.NSamples).Min, (uint)btFastMax));
waveBurstConfig.NSamples = AdjustByMinMax(waveBurstConfig.NSamples, conditionResolver.GetRange(() => waveBurstConfig.NSamples));

// The wave duration uses integer division: 8192 / 4 = 2048 s, leaving 3600 − 2048 − 20 = 1532 s,
// or 6128 samples, for the altimeter. Those two durations become the run times before clamping.
var waveTime = waveBurstConfig.NSamples / waveBurstConfig.SamplingRate;
var altimeterTime = waveConfig.BurstInterval - waveTime - idleTotal;

altimeterBurstConfig.NSamples = (uint)(altimeterTime * altimeterBurstConfig.SamplingRate);

alternateConfig.PlanRunTime = (int)waveTime;
alternateConfig.Plan1RunTime = (int)altimeterTime;
alternateConfig.PlanRunTime = AdjustByMinMax(alternateConfig.PlanRunTime, runTimeRange);
alternateConfig.Plan1RunTime = AdjustByMinMax(alternateConfig.Plan1RunTime, run1TimeRange);
}

/// <summary>
/// Derives one plan's average-profile settings in a fixed order, because each step feeds the next.
/// Cell geometry and count come first, then power level and altimeter window, bandwidth and
/// multiplexing. The minimum averaging interval then sets AIStep and the lower bounds for
/// AverageInterval and ProfileInterval, followed by the ping count and the averaging-section flags.
/// Salinity, sound velocity, orientation, mounting and geography are taken from application entry 0
/// whichever plan is processed.
/// </summary>
private void ProcessAvgConfig(Application application,
PlanConfig planConfig,
ProfileConfig profileConfig,
BurstConfig? burstConfig,
EchoSounderConfig? echoSounderConfig,
TmAvgConfig tmavgConfig,
DeploymentConfigExtension deploymentConfigExtension,
DeployConfigConditionResolver conditionResolver)
{
planConfig.Salinity = (float)appBasedDeployConfig.ApplicationConfig[0].Salinity;
planConfig.SoundVelocity = (float)appBasedDeployConfig.ApplicationConfig[0].SoundVelocityValue;

bool upLooking = appBasedDeployConfig.ApplicationConfig[0].Orientation == Orientation.UpLooking;

// Blanking distance and cell size are clamped first because the end-of-profile bound and the cell
// count depend on them.
profileConfig.BlankingDistance = AdjustByMinMax(profileConfig.BlankingDistance, conditionResolver.GetRange(() => profileConfig.BlankingDistance));
profileConfig.CellSize = AdjustByMinMax(profileConfig.CellSize, conditionResolver.GetRange(() => profileConfig.CellSize));

// The end of profile is kept between the blanking distance and the whole-number floor of the
// maximum profiling range for this frequency.
deploymentConfigExtension.AvgEndProfile = AdjustByMinMax(deploymentConfigExtension.AvgEndProfile,
new GenericRange<float>(profileConfig.BlankingDistance,
(float)Math.Floor(BBPShared.GetMaxProfRange(planConfig.Frequency, false))));

// The cell count covers the span from blanking to end of profile, plus one cell when the covered
// distance still falls short of the desired range. Example: end 20, blanking 0.5 and cell 2 give
// floor(9.75) = 9 cells reaching 18.5; with desired range 19 that becomes 10.
ushort nbins = (ushort)Math.Floor((deploymentConfigExtension.AvgEndProfile - profileConfig.BlankingDistance) /
profileConfig.CellSize);
if (profileConfig.BlankingDistance + nbins * profileConfig.CellSize < deploymentConfigExtension.AvgDesiredRange)
{
// round up to maintain be smaller than range+cs.
nbins = (ushort)(nbins + 1);
}

profileConfig.NCells = AdjustByMinMax(nbins, conditionResolver.GetRange(() => profileConfig.NCells));

profileConfig.PowerLevel = AdjustByMinMax(profileConfig.PowerLevel, conditionResolver.GetRange(() => profileConfig.PowerLevel));

int nechograms = 0;
bool pulsecomp = false;
if (burstConfig != null && burstConfig.EchoSounder && echoSounderConfig != null)
{
nechograms = echoSounderConfig.NEchograms;
pulsecomp = echoSounderConfig.PulseCompEnabled;
}

// The instrument type here comes from the configuration's reported instrument name. Signature55
// and Signature100 leave the altimeter window untouched. For other instruments the window is
// clamped and any exception from those lookups is discarded, so the start value stays assigned if
// only the end fails.
var instrumentType = InstrumentId.GetType(ad2cpConfiguration.BBPInfo.Id.InstrumentName);
switch (instrumentType)
{
case InstrumentType.Signature55:
case InstrumentType.Signature100:
break;

default:
try
{
profileConfig.AltimeterStart = AdjustByMinMax(profileConfig.AltimeterStart, conditionResolver.GetRange(() => profileConfig.AltimeterStart));
profileConfig.AltimeterEnd = AdjustByMinMax(profileConfig.AltimeterEnd, conditionResolver.GetRange(() => profileConfig.AltimeterEnd));
}
catch (Exception) { }
break;
}

// Bandwidth is decided only at 100, 250, 500 and 1000; other frequencies keep their stored
// selection. Broad is the default. When the end of profile exceeds the broad nominal range it
// switches to narrow, except at 100 or 250 with burst waves or wave height, where broad is kept.
// At 100, a power level above −6 then forces narrow regardless.
if (planConfig.Frequency == 100 || planConfig.Frequency == 250 || planConfig.Frequency == 500 || planConfig.Frequency == 1000)
{
profileConfig.BandwidthSelection = Bandwidth.BROAD;

// The nominal range uses the power level shifted by an SNR adjustment that depends on instrument
// type and geography.
var nominalRange = BBPShared.CalcNominalRange(planConfig.Frequency,
profileConfig.CellSize,
profileConfig.PowerLevel + ApplicationConfigHelper.SnrAdjustment(appBasedDeployConfig.InstrumentId.InstrumentType, appBasedDeployConfig.ApplicationConfig[0].Geography),
true);
if (deploymentConfigExtension.AvgEndProfile > nominalRange)
{
if (planConfig.Frequency != 100 && planConfig.Frequency != 250)
{
profileConfig.BandwidthSelection = Bandwidth.NARROW;
}
else if (planConfig.BurstEnabled && (application.HasFlag(Application.BurstWaves) || application.HasFlag(Application.BurstWaveHeight)))
{
profileConfig.BandwidthSelection = Bandwidth.BROAD;
}
else
{
profileConfig.BandwidthSelection = Bandwidth.NARROW;
}
}

// Additional BW change for 100kHz only when power level > -6
if (planConfig.Frequency == 100)
{
if (profileConfig.PowerLevel > -6)
{
profileConfig.BandwidthSelection = Bandwidth.NARROW;
}
}
}

// Multiplexing is decided only at 100, 250, 55 and 75; at other frequencies MultiplexorSelection
// keeps its stored value.
if (planConfig.Frequency == 100 || planConfig.Frequency == 250 || planConfig.Frequency == 55 || planConfig.Frequency == 75)
{
// use state machine algorithms when multiplexing available
var plThreshold = -6.0f;

// 100kHz deep
if ((planConfig.Frequency == 100) && (appBasedDeployConfig.InstrumentId.IsDeepWater))
{
var plmax = conditionResolver.GetRange(() => profileConfig.PowerLevel, false).Max;
var csmax = conditionResolver.GetRange(() => profileConfig.CellSize, false).Max;
// Cleared first, so for an LADCP it stays false.
profileConfig.MultiplexorSelection = false;
// For a deep-water 100 instrument the −6 threshold is raised by 10·log10(maximum cell size /
// current cell size), capped at the maximum power level, and floored to 0.1. Example: maximum cell
// 8 and cell 2 give −6 + 6.02 = 0.02, floored to 0.0.
var plthresmux = Math.Min(plmax, plThreshold + 10 * Math.Log10(csmax / profileConfig.CellSize));
plthresmux = Math.Floor(plthresmux * 10.0) / 10.0;
// An LADCP has its power-level maximum lowered to that threshold and its power level clamped to
// it; other deep-water units multiplex when the power level exceeds the threshold.
if (appBasedDeployConfig.InstrumentId.IsLADCP)
{
// PL is max PL
conditionResolver.PutDynamicRange(() => profileConfig.PowerLevel, new GenericRange<float>(conditionResolver.GetRange(() => profileConfig.PowerLevel).Min, (float)plthresmux));
profileConfig.PowerLevel = AdjustByMinMax(profileConfig.PowerLevel, conditionResolver.GetRange(() => profileConfig.PowerLevel));
}
else
{
profileConfig.MultiplexorSelection = profileConfig.PowerLevel > plthresmux;
}
}
else
{
// All other cases in this frequency set multiplex whenever the power level exceeds −6.
profileConfig.MultiplexorSelection = profileConfig.PowerLevel > plThreshold;
}
}

// Uses the settings finalized above, including the multiplexing choice, so it has to follow them.
var minAI = (ushort)BBPShared.CalcMinAI(planConfig.Frequency,
profileConfig.CellSize,
(int)profileConfig.NCells,
profileConfig.BlankingDistance,
Convert.ToInt32(profileConfig.MultiplexorSelection),
profileConfig.NBeams,
profileConfig.Altimeter,
profileConfig.IceTrack,
planConfig.BurstEnabled,
nechograms,
pulsecomp);

// cross-app interactions
if (planConfig.Frequency == 100 && planConfig.BurstEnabled)
{
// At 100 with burst on, a burst interval that is not a multiple of the minimum replaces the
// minimum. Example: minimum 7 and burst interval 600 leave remainder 5, so the minimum becomes
// 600; with 700 it stays 7.
minAI = (planConfig.BurstInterval % minAI) != 0 ? planConfig.BurstInterval : minAI;
}

// The averaging-interval range runs from minAI to the smaller of the profile interval and the
// resolver's maximum. minAI also becomes AIStep, which the rounding below and the fine/coarse
// rules use.
var maxAI = Math.Min(planConfig.ProfileInterval, conditionResolver.GetRange(() => profileConfig.AverageInterval, false).Max);
conditionResolver.PutDynamicRange(() => profileConfig.AverageInterval, new GenericRange<ushort>(minAI, maxAI));
deploymentConfigExtension.AIStep = minAI;

// Rounds the stored interval down to a multiple of the step before clamping: 65 with step 7
// becomes 63, and a result below minAI is lifted by the clamp.
var aiorig = profileConfig.AverageInterval;
if ((aiorig % deploymentConfigExtension.AIStep) != 0)
{
aiorig = (ushort)(Math.Floor((float)aiorig / (float)deploymentConfigExtension.AIStep) * deploymentConfigExtension.AIStep);
}

profileConfig.AverageInterval = AdjustByMinMax(aiorig, conditionResolver.GetRange(() => profileConfig.AverageInterval));

// RangeStep is 1 on Signature55 and 0.1 otherwise; this type test uses
// appBasedDeployConfig.InstrumentId, not the name-based type above.
deploymentConfigExtension.RangeStep = 0.1;
if (appBasedDeployConfig.InstrumentId.InstrumentType == InstrumentType.Signature55)
{
deploymentConfigExtension.RangeStep = 1;
}

// The profile interval may not drop below the minimum averaging interval; its resolver maximum is
// kept.
var maxProfileInterval = conditionResolver.GetRange(() => planConfig.ProfileInterval).Max;
conditionResolver.PutDynamicRange(() => planConfig.ProfileInterval, new GenericRange<ushort>(minAI, maxProfileInterval));
planConfig.ProfileInterval = AdjustByMinMax(planConfig.ProfileInterval, conditionResolver.GetRange(() => planConfig.ProfileInterval));

// ensure npings within requirements
var minPings = (ushort)Math.Max(BBPShared.CalcMinPingsAI(profileConfig.AverageInterval), 1);
// Ping budget for the clamped averaging interval; minPings above is at least 1.
var maxPings = (ushort)BBPShared.CalcMaxPingsAI(planConfig.Frequency,
profileConfig.AverageInterval,
profileConfig.CellSize,
profileConfig.NCells,
profileConfig.BlankingDistance,
Convert.ToInt32(profileConfig.MultiplexorSelection),
profileConfig.NBeams,
profileConfig.Altimeter,
profileConfig.IceTrack,
planConfig.BurstEnabled,
nechograms,
pulsecomp,
upLooking);

// With automatic load, the ping count is derived from velocity settings, clamped to
// minPings..maxPings, and load and tick follow from it. With manual load, the ping count is
// derived from the stored load percentage instead.
if (deploymentConfigExtension.AvgAutoMeasurementLoad)
{
// Bottom track sets ProfileInterval equal to the clamped AverageInterval and takes one ping off
// the budget, never going below 1.
if (application == Application.AvgBottomTrack)
{
planConfig.ProfileInterval = profileConfig.AverageInterval;

// account for one extra sample period during RTC startup
maxPings = (ushort)Math.Max(maxPings - 1, 1);
}

conditionResolver.PutDynamicRange(() => profileConfig.NPings, new GenericRange<ushort>(minPings, maxPings));
var npingsNoShareAI = (ushort)BBPShared.CalcNpings(profileConfig.CellSize, profileConfig.VelocityRange, 0.015f, profileConfig.BandwidthSelection == Bandwidth.BROAD, 20.0f, planConfig.Frequency, 1500, profileConfig.NBeams);

// Surface-buoy stepping as in UpdateAverageOptions: the count grows in whole averaging intervals
// while it stays within both the velocity-based count and maxPings, and that result is then
// clamped.
if (appBasedDeployConfig.ApplicationConfig[0].Mounting == Mounting.SurfaceBuoy)
{
var npingsMin = Math.Min(maxPings, profileConfig.AverageInterval);
while (npingsMin + profileConfig.AverageInterval <= Math.Min(npingsNoShareAI, maxPings))
{
npingsMin += profileConfig.AverageInterval;
}

npingsNoShareAI = npingsMin;
}

profileConfig.NPings = AdjustByMinMax(npingsNoShareAI, conditionResolver.GetRange(() => profileConfig.NPings));
// Example: 90 pings of 360 possible give load 25 and tick 100 / 360 ≈ 0.28, the load change for
// one ping.
deploymentConfigExtension.AvgMeasurementLoad = 100f * profileConfig.NPings / maxPings;
deploymentConfigExtension.AvgMeasurementLoadTick = 100f / (float)maxPings;
}
else
{
profileConfig.NPings = (ushort)BBPShared.NPingsAvgMeasLoad(deploymentConfigExtension.AvgMeasurementLoad,
planConfig.Frequency,
profileConfig.AverageInterval,
profileConfig.CellSize,
profileConfig.NCells,
profileConfig.BlankingDistance,
Convert.ToInt32(profileConfig.MultiplexorSelection),
profileConfig.NBeams,
profileConfig.Altimeter,
profileConfig.IceTrack,
planConfig.BurstEnabled,
nechograms,
pulsecomp,
upLooking);

// For a surface buoy the load-derived count is rounded down to whole averaging intervals, starting
// from min(maxPings, AI). Example: AI 60 and 200 pings give 60, 120, 180, so 180; this value is
// not clamped against the NPings range.
if (appBasedDeployConfig.ApplicationConfig[0].Mounting == Mounting.SurfaceBuoy)
{
var npingsMin = Math.Min(maxPings, profileConfig.AverageInterval);
while (npingsMin + profileConfig.AverageInterval <= profileConfig.NPings)
{
npingsMin += profileConfig.AverageInterval;
}

profileConfig.NPings = npingsMin;
}
}

// With a TmAvg config, the averaging interval is copied into it. If the section is enabled and an
// AHRS is installed, the profile records in BEAM and bin mapping is on only when the section's own
// system is ENU. Otherwise the profile takes the section's coordinate system and bin mapping is
// off.
if (tmavgConfig != null)
{
tmavgConfig.AverageInterval = profileConfig.AverageInterval;
tmavgConfig.TiltDisabled = false;
tmavgConfig.PercentGoodEnabled = false;
if (tmavgConfig.Enable && appBasedDeployConfig.AhrsInstalled)
{
// Force favor bin-mapping when possible
profileConfig.CoordSystem = CoordinateSystem.BEAM;
tmavgConfig.BinMappingEnabled = tmavgConfig.CoordSystem == CoordinateSystem.ENU;
}
else
{
// select coordinate system based on inputs
profileConfig.CoordSystem = tmavgConfig.CoordSystem;
tmavgConfig.BinMappingEnabled = false;
}
}
}

/// <summary>
/// Derives one burst plan's settings in dependency order. Burst-interval limits come first, then
/// the maximum sampling rate, cell geometry and count, power level, altimeter window, ping count
/// and measurement load, and then the sample count. With wave processing, a power-of-two sample
/// count and band end follow. Salinity and sound velocity come from application entry 0 for every
/// plan.
/// </summary>
private void ProcessBurstConfig(Application application,
PlanConfig planConfig,
BurstConfig burstConfig,
BurstHrConfig? burstHrConfig,
EchoSounderConfig? echoSounderConfig,
WaveProcessingConfig? waveProcessingConfig,
DeploymentConfigExtension deploymentConfigExtension,
DeployConfigConditionResolver conditionResolver)
{
planConfig.Salinity = (float)appBasedDeployConfig.ApplicationConfig[0].Salinity;
planConfig.SoundVelocity = (float)appBasedDeployConfig.ApplicationConfig[0].SoundVelocityValue;

if (application.HasFlag(Application.BurstWaves) || application.HasFlag(Application.BurstWaveHeight) || application.HasFlag(Application.BurstWaves5Beams))
{
var minInter = 20 * 60; // 20 min for wave
conditionResolver.PutDynamicRange(() => planConfig.BurstInterval, new GenericRange<ushort>((ushort)minInter, conditionResolver.GetRange(() => planConfig.BurstInterval).Max));
}

// On Signature100 echo-sounder plans, a burst interval missing from ValidBurstIntervals is
// replaced by the first valid entry, or by 0 if the list is empty.
if ((appBasedDeployConfig.InstrumentId.InstrumentType == InstrumentType.Signature100) && application.HasFlag(Application.BurstEchoSounder))
{
// ensure valid BI
var vbi = deploymentConfigExtension.ValidBurstIntervals;
if (!vbi.Contains(planConfig.BurstInterval))
{
planConfig.BurstInterval = vbi.FirstOrDefault();
}
}

// Calc and update SR's
int nhres = 0;
if (burstHrConfig != null)
{
nhres = (int)burstHrConfig.Processing;
}

int nechograms = 0;
if (echoSounderConfig != null)
{
nechograms = echoSounderConfig.NEchograms;
}

// The sampling-rate ceiling depends on beams, profiling, altimeter, bottom track, HR options, HR
// processing, echograms and disabled velocity; enabled wave processing caps it further at 2.
var maxSR = (ushort)BBPShared.CalcMaxSRburst(planConfig.Frequency,
burstConfig.NBeams,
planConfig.ProfileEnabled,
burstConfig.Altimeter,
burstConfig.BottomTrack,
burstConfig.HighResolution,
burstConfig.HighResolution5,
nhres,
nechograms,
burstConfig.DisableVelocity);

if (waveProcessingConfig != null && waveProcessingConfig.Enable)
{
maxSR = Math.Min(maxSR, (ushort)2);
}

// A range of 0..maxSR is put, but the sampling rate itself is chosen from the resolver's
// allowed-value list: a listed value stays, and any other becomes the list's last entry.
conditionResolver.PutDynamicRange(() => burstConfig.SamplingRate, new GenericRange<ushort>(0, maxSR));
burstConfig.SamplingRate = AdjustByMinMax(burstConfig.SamplingRate, conditionResolver.GetValues(() => burstConfig.SamplingRate));

// TAG === PROFILE SIZE LOGIC ====
burstConfig.BlankingDistance = AdjustByMinMax(burstConfig.BlankingDistance, conditionResolver.GetRange(() => burstConfig.BlankingDistance));
burstConfig.CellSize = AdjustByMinMax(burstConfig.CellSize, conditionResolver.GetRange(() => burstConfig.CellSize));
// On Signature500 burst applications running at the maximum sampling rate, the end of profile is
// capped at 65, so a frequency maximum of 90 becomes 65.
var maxProfileRange = (int)Math.Floor(BBPShared.GetMaxProfRange(planConfig.Frequency, false));
if (appBasedDeployConfig.InstrumentId.InstrumentType == InstrumentType.Signature500 && ApplicationConfigHelper.IsBurstApp(application))
{
if (burstConfig.SamplingRate == maxSR)
{
maxProfileRange = Math.Min(maxProfileRange, 65);
}
}

deploymentConfigExtension.BurstEndProfile = AdjustByMinMax(deploymentConfigExtension.BurstEndProfile, new GenericRange<float>(burstConfig.BlankingDistance, maxProfileRange));

// Same cell-count rule as the average section, measured against BurstDesiredRange; wave height
// then overrides the result with a single cell.
ushort nbins = (ushort)Math.Floor((deploymentConfigExtension.BurstEndProfile - burstConfig.BlankingDistance) / burstConfig.CellSize);
if (burstConfig.BlankingDistance + nbins * burstConfig.CellSize < deploymentConfigExtension.BurstDesiredRange)
{
nbins = (ushort)(nbins + 1);
}

burstConfig.NCells = AdjustByMinMax(nbins, conditionResolver.GetRange(() => burstConfig.NCells));
if (application.HasFlag(Application.BurstWaveHeight))
{
burstConfig.NCells = 1;
}

// POWER LEVEL
burstConfig.PowerLevel = AdjustByMinMax(burstConfig.PowerLevel, conditionResolver.GetRange(() => burstConfig.PowerLevel));

deploymentConfigExtension.RangeStep = 0.1;
if (appBasedDeployConfig.InstrumentId.InstrumentType == InstrumentType.Signature55)
{
deploymentConfigExtension.RangeStep = 1;
}

// Altimeter-window clamping discards any exception, leaving earlier assignments in place.
try
{
burstConfig.AltimeterStart = AdjustByMinMax(burstConfig.AltimeterStart, conditionResolver.GetRange(() => burstConfig.AltimeterStart));
burstConfig.AltimeterEnd = AdjustByMinMax(burstConfig.AltimeterEnd, conditionResolver.GetRange(() => burstConfig.AltimeterEnd));
}
catch (Exception) { }

// With automatic load, the ping count comes from the velocity range and cell size, clamped to
// 0..maxNPings; the five-beam velocity range is used when only one beam is selected. Single-beam
// bursts on beam 5 with altimeter on and velocity disabled, and echo-sounder applications, are
// forced to one ping.
if (deploymentConfigExtension.BurstAutoMeasurementLoad)
{
var maxNPings = (ushort)BBPShared.CalcMaxPingsBurst(planConfig.Frequency,
burstConfig.SamplingRate,
burstConfig.NBeams,
planConfig.ProfileEnabled,
burstConfig.Altimeter,
burstConfig.BottomTrack,
burstConfig.HighResolution,
burstConfig.HighResolution5,
nhres,
nechograms);

var minNPings = (ushort)0;
conditionResolver.PutDynamicRange(() => burstConfig.NPings, new GenericRange<ushort>(minNPings, maxNPings));
var velRage = burstConfig.VelocityRange;
if (burstConfig.NBeams == 1)
{
velRage = burstConfig.VelocityRange5;
}

var npings = (ushort)BBPShared.CalcNpings(burstConfig.CellSize,
velRage,
0.015f,
true,
20.0f,
planConfig.Frequency,
1500,
burstConfig.NBeams);

burstConfig.NPings = AdjustByMinMax(npings, conditionResolver.GetRange(() => burstConfig.NPings));

if (burstConfig.NBeams == 1 && burstConfig.BeamSel == 5 && burstConfig.Altimeter && burstConfig.DisableVelocity)
{
burstConfig.NPings = 1;
}

if (application.HasFlag(Application.BurstEchoSounder))
{
burstConfig.NPings = 1;
}

// A zero budget reports load and tick as 100 instead of dividing by zero. Otherwise, for example,
// 4 pings of 16 give load 25 and tick 6.25.
if (maxNPings == 0)
{
deploymentConfigExtension.BurstMeasurementLoad = 100f;
deploymentConfigExtension.BurstMeasurementLoadTick = 100f;
}
else
{
deploymentConfigExtension.BurstMeasurementLoad = 100f * burstConfig.NPings / maxNPings;
deploymentConfigExtension.BurstMeasurementLoadTick = 100f / (float)maxNPings;
}
}
else
{
// Manual load converts the stored percentage back into pings, passing the result of IsVelCH5's
// beam test to the library.
burstConfig.NPings = (ushort)BBPShared.NPingsBurstMeasLoad(deploymentConfigExtension.BurstMeasurementLoad,
planConfig.Frequency,
planConfig.ProfileEnabled,
burstConfig.SamplingRate,
burstConfig.NBeams,
IsVelCH5(burstConfig),
burstConfig.Altimeter);

if (burstConfig.NBeams == 1 && burstConfig.BeamSel == 5 && burstConfig.Altimeter && burstConfig.DisableVelocity)
{
burstConfig.NPings = 1;
}
}

// Disabled velocity forces one ping in both load modes.
if (burstConfig.DisableVelocity)
{
burstConfig.NPings = 1;
}

// Manage N Samples
uint nsmin = 0;
// Sample-count limits run up to BurstInterval × SamplingRate, e.g. 1200 × 2 = 2400. Wave
// applications need at least 1024 × SR, and with wave processing enabled both limits become 1024 ×
// SR, pinning the count.
uint nsmax = (uint)planConfig.BurstInterval * (uint)burstConfig.SamplingRate;
if (application.HasFlag(Application.BurstWaves) || application.HasFlag(Application.BurstWaveHeight))
{
nsmin = 1024 * (uint)burstConfig.SamplingRate;
if (waveProcessingConfig != null && waveProcessingConfig.Enable)
{
nsmax = nsmin;
nsmin = 1024 * (uint)burstConfig.SamplingRate;
}
}

conditionResolver.PutDynamicRange(() => burstConfig.NSamples, new GenericRange<uint>(nsmin, nsmax));

// Continuous measurement lets the library pick the sample count from the interval and rate;
// otherwise the stored count is clamped.
if (deploymentConfigExtension.BurstMeasurementContinuous)
{
burstConfig.NSamples = (uint)BBPShared.CalcMaxNSburst((int)planConfig.BurstInterval, (int)burstConfig.SamplingRate, (int)burstConfig.NSamples);
}
else
{
burstConfig.NSamples = AdjustByMinMax(burstConfig.NSamples, conditionResolver.GetRange(() => burstConfig.NSamples));
}

// Wave processing then replaces the count with 256 × SR, doubled until it reaches the stored count
// or 1024 × SR, so it ends at 256, 512 or 1024 times SR. Example: SR 2 and 1500 samples give 512,
// 1024, 2048. The band end is half the rate minus 0.01, capped at 0.99: SR 1 gives 0.49 and SR 2
// gives 0.99.
if (waveProcessingConfig != null && waveProcessingConfig.Enable)
{
// Power of 2
uint numSamples = 256 * (uint)burstConfig.SamplingRate;
uint numSamplesMax = 1024 * (uint)burstConfig.SamplingRate;
while (numSamples < burstConfig.NSamples && numSamples < numSamplesMax)
{
// Find max power of 2
numSamples *= 2;
}

burstConfig.NSamples = numSamples;

float maxBandFreq = 0.5f * burstConfig.SamplingRate;
waveProcessingConfig.FrequencyEnd = Math.Min(maxBandFreq - 0.01f, 0.99f);
}
}

/// <summary>
/// Derives high-resolution burst geometry and lag. The cell-count rule matches the other sections,
/// measured against BurstDesiredRange with the HR maximum profile range, and wave height forces one
/// cell. The lag is set from the pulse-distance mode, then raised if needed so it lies beyond the
/// last cell.
/// </summary>
private void ProcessBurstHrConfig(Application application,
PlanConfig planConfig,
BurstHrConfig burstHrConfig,
DeploymentConfigExtension deploymentConfigExtension,
DeployConfigConditionResolver conditionResolver)
{
burstHrConfig.BlankingDistance = AdjustByMinMax(burstHrConfig.BlankingDistance, conditionResolver.GetRange(() => burstHrConfig.BlankingDistance));
burstHrConfig.CellSize = AdjustByMinMax(burstHrConfig.CellSize, conditionResolver.GetRange(() => burstHrConfig.CellSize));

deploymentConfigExtension.BurstHrEndProfile = AdjustByMinMax(deploymentConfigExtension.BurstHrEndProfile,
new GenericRange<float>(burstHrConfig.BlankingDistance,
(float)Math.Floor(BBPShared.GetMaxProfRange(planConfig.Frequency, true))));

ushort nbins = (ushort)Math.Floor((deploymentConfigExtension.BurstHrEndProfile - burstHrConfig.BlankingDistance) / burstHrConfig.CellSize);
if (burstHrConfig.BlankingDistance + nbins * burstHrConfig.CellSize < deploymentConfigExtension.BurstDesiredRange)
{
nbins = (ushort)(nbins + 1);
}

burstHrConfig.NCells = AdjustByMinMax(nbins, conditionResolver.GetRange(() => burstHrConfig.NCells));
if (application.HasFlag(Application.BurstWaveHeight))
{
burstHrConfig.NCells = 1;
}

burstHrConfig.PowerLevel = AdjustByMinMax(burstHrConfig.PowerLevel, conditionResolver.GetRange(() => burstHrConfig.PowerLevel));

deploymentConfigExtension.RangeStep = 0.1;
if (appBasedDeployConfig.InstrumentId.InstrumentType == InstrumentType.Signature55)
{
deploymentConfigExtension.RangeStep = 1;
}

// Bottom mode puts the lag 0.1 beyond the distance to bottom and surface mode at half the distance
// to surface; velocity mode asks the library for both lags. Any other mode keeps the stored lags.
switch (deploymentConfigExtension.PulseDistance)
{
case PulseDistanceType.AutoDistToBottom:
burstHrConfig.Lag = (float)deploymentConfigExtension.DistanceToBottom + 0.1f;
burstHrConfig.Lag5 = (float)deploymentConfigExtension.DistanceToBottom + 0.1f;
break;

case PulseDistanceType.AutoDistToSurface:
burstHrConfig.Lag = 0.5f * (float)deploymentConfigExtension.DistanceToSurface;
burstHrConfig.Lag5 = 0.5f * (float)deploymentConfigExtension.DistanceToSurface;
break;

case PulseDistanceType.AutoVelocityRange:
burstHrConfig.Lag = BBPShared.CalcLagHR5(planConfig.Frequency,
deploymentConfigExtension.DesiredVelocityRange,
(int)burstHrConfig.Processing,
(int)burstHrConfig.SideCorrelators);
burstHrConfig.Lag5 = BBPShared.CalcLagHR5(planConfig.Frequency,
deploymentConfigExtension.DesiredVelocityRange,
(int)burstHrConfig.Processing,
(int)burstHrConfig.SideCorrelators);
break;
}

// The minimum lag is the end of the last cell plus 0.05: blanking 0.1 and 10 cells of 0.02 give
// 0.35. Both lags are clamped between that minimum and their resolver maximum.
var minLag = burstHrConfig.BlankingDistance + burstHrConfig.NCells * burstHrConfig.CellSize + 0.05;
conditionResolver.PutDynamicRange(() => burstHrConfig.Lag, new GenericRange<float>((float)minLag, conditionResolver.GetRange(() => burstHrConfig.Lag).Max));
conditionResolver.PutDynamicRange(() => burstHrConfig.Lag5, new GenericRange<float>((float)minLag, conditionResolver.GetRange(() => burstHrConfig.Lag5).Max));

burstHrConfig.Lag = AdjustByMinMax(burstHrConfig.Lag, conditionResolver.GetRange(() => burstHrConfig.Lag));
burstHrConfig.Lag5 = AdjustByMinMax(burstHrConfig.Lag5, conditionResolver.GetRange(() => burstHrConfig.Lag5));
}

/// <summary>
/// Derives the echo-sounder section. Cell geometry is bounded by the maximum echo range, and each
/// channel's frequency, bin count, transmit and power settings are checked. Raw recording rates are
/// bounded below by the burst sampling rate. The cell-count test compares against AvgDesiredRange,
/// not the burst desired range.
/// </summary>
private void ProcessEchoSounderConfig(Application application,
PlanConfig planConfig,
BurstConfig burstConfig,
EchoSounderConfig echoSounderConfig,
DeploymentConfigExtension deploymentConfigExtension,
DeployConfigConditionResolver conditionResolver)
{
echoSounderConfig.BlankingDistance = AdjustByMinMax(echoSounderConfig.BlankingDistance, conditionResolver.GetRange(() => echoSounderConfig.BlankingDistance));
echoSounderConfig.CellSize = AdjustByMinMax(echoSounderConfig.CellSize, conditionResolver.GetRange(() => echoSounderConfig.CellSize));

deploymentConfigExtension.EchoSounderEndProfile = AdjustByMinMax(deploymentConfigExtension.EchoSounderEndProfile,
new GenericRange<float>(echoSounderConfig.BlankingDistance,
(float)Math.Floor(BBPShared.GetMaxEchoRange(planConfig.Frequency))));

ushort nbins = (ushort)Math.Floor((deploymentConfigExtension.EchoSounderEndProfile - echoSounderConfig.BlankingDistance) / echoSounderConfig.CellSize);
if (echoSounderConfig.BlankingDistance + nbins * echoSounderConfig.CellSize < deploymentConfigExtension.AvgDesiredRange)
{
nbins = (ushort)(nbins + 1);
}

echoSounderConfig.NCells = AdjustByMinMax(nbins, conditionResolver.GetRange(() => echoSounderConfig.NCells));

// On a Signature100 with pulse compression on channel 1, Frequency1 is set to 90 before the
// allowed-value check, which keeps 90 only if it is listed and otherwise takes the list's last
// entry.
var instrumentType = InstrumentId.GetType(ad2cpConfiguration.BBPInfo.Id.InstrumentName);
if (echoSounderConfig.PulseCompFreq1)
{
if (instrumentType == InstrumentType.Signature100)
{
echoSounderConfig.Frequency1 = 90;
}
}

echoSounderConfig.Frequency1 = AdjustByMinMax(echoSounderConfig.Frequency1, conditionResolver.GetValues(() => echoSounderConfig.Frequency1));
echoSounderConfig.Frequency2 = AdjustByMinMax(echoSounderConfig.Frequency2, conditionResolver.GetValues(() => echoSounderConfig.Frequency2));
echoSounderConfig.Frequency3 = AdjustByMinMax(echoSounderConfig.Frequency3, conditionResolver.GetValues(() => echoSounderConfig.Frequency3));

// Bin counts come from allowed-value lists when the resolver has one for channel 1 and from ranges
// otherwise; the channel-1 list decides this for all three channels.
if (conditionResolver.GetValues(() => echoSounderConfig.NBinFreq1).Count > 0)
{
echoSounderConfig.NBinFreq1 = AdjustByMinMax(echoSounderConfig.NBinFreq1, conditionResolver.GetValues(() => echoSounderConfig.NBinFreq1));
echoSounderConfig.NBinFreq2 = AdjustByMinMax(echoSounderConfig.NBinFreq2, conditionResolver.GetValues(() => echoSounderConfig.NBinFreq2));
echoSounderConfig.NBinFreq3 = AdjustByMinMax(echoSounderConfig.NBinFreq3, conditionResolver.GetValues(() => echoSounderConfig.NBinFreq3));
}
else
{
echoSounderConfig.NBinFreq1 = AdjustByMinMax(echoSounderConfig.NBinFreq1, conditionResolver.GetRange(() => echoSounderConfig.NBinFreq1));
echoSounderConfig.NBinFreq2 = AdjustByMinMax(echoSounderConfig.NBinFreq2, conditionResolver.GetRange(() => echoSounderConfig.NBinFreq2));
echoSounderConfig.NBinFreq3 = AdjustByMinMax(echoSounderConfig.NBinFreq3, conditionResolver.GetRange(() => echoSounderConfig.NBinFreq3));
}

echoSounderConfig.XmitFreq1 = AdjustByMinMax(echoSounderConfig.XmitFreq1, conditionResolver.GetRange(() => echoSounderConfig.XmitFreq1));
echoSounderConfig.XmitFreq2 = AdjustByMinMax(echoSounderConfig.XmitFreq2, conditionResolver.GetRange(() => echoSounderConfig.XmitFreq2));
echoSounderConfig.XmitFreq3 = AdjustByMinMax(echoSounderConfig.XmitFreq3, conditionResolver.GetRange(() => echoSounderConfig.XmitFreq3));

echoSounderConfig.PowerLevelFreq1 = AdjustByMinMax(echoSounderConfig.PowerLevelFreq1, conditionResolver.GetRange(() => echoSounderConfig.PowerLevelFreq1));
echoSounderConfig.PowerLevelFreq2 = AdjustByMinMax(echoSounderConfig.PowerLevelFreq2, conditionResolver.GetRange(() => echoSounderConfig.PowerLevelFreq2));
echoSounderConfig.PowerLevelFreq3 = AdjustByMinMax(echoSounderConfig.PowerLevelFreq3, conditionResolver.GetRange(() => echoSounderConfig.PowerLevelFreq3));

// Raw recording ranges start at the burst sampling rate. A rate of 0 skips the clamp and stays 0,
// while a nonzero rate below the burst rate is raised to it.
var rawMin1 = burstConfig.SamplingRate;
var rawMax1 = conditionResolver.GetRange(() => echoSounderConfig.RawRecordingFreq1).Max;
conditionResolver.PutDynamicRange(() => echoSounderConfig.RawRecordingFreq1, new GenericRange<ushort>(rawMin1, rawMax1));
if (echoSounderConfig.RawRecordingFreq1 != 0)
{
echoSounderConfig.RawRecordingFreq1 = AdjustByMinMax(echoSounderConfig.RawRecordingFreq1, conditionResolver.GetRange(() => echoSounderConfig.RawRecordingFreq1));
}

var rawMin2 = burstConfig.SamplingRate;
var rawMax2 = conditionResolver.GetRange(() => echoSounderConfig.RawRecordingFreq2).Max;
conditionResolver.PutDynamicRange(() => echoSounderConfig.RawRecordingFreq2, new GenericRange<ushort>(rawMin2, rawMax2));
if (echoSounderConfig.RawRecordingFreq2 != 0)
{
echoSounderConfig.RawRecordingFreq2 = AdjustByMinMax(echoSounderConfig.RawRecordingFreq2, conditionResolver.GetRange(() => echoSounderConfig.RawRecordingFreq2));
}

var rawMin3 = burstConfig.SamplingRate;
var rawMax3 = conditionResolver.GetRange(() => echoSounderConfig.RawRecordingFreq3).Max;
conditionResolver.PutDynamicRange(() => echoSounderConfig.RawRecordingFreq3, new GenericRange<ushort>(rawMin3, rawMax3));
if (echoSounderConfig.RawRecordingFreq3 != 0)
{
echoSounderConfig.RawRecordingFreq3 = AdjustByMinMax(echoSounderConfig.RawRecordingFreq3, conditionResolver.GetRange(() => echoSounderConfig.RawRecordingFreq3));
}

// handle freq zero
if (echoSounderConfig.Frequency1 == 0)
{
// A channel whose frequency is 0 gets raw recording 0, overriding the clamp above.
echoSounderConfig.RawRecordingFreq1 = 0;
}

if (echoSounderConfig.Frequency2 == 0)
{
echoSounderConfig.RawRecordingFreq2 = 0;
}

if (echoSounderConfig.Frequency3 == 0)
{
echoSounderConfig.RawRecordingFreq3 = 0;
}
}

/// <summary>
/// True when the beam selection's text contains the digit 5 or when five beams are used. The text
/// test matches any number containing 5, so a BeamSel of 15 also returns true.
/// </summary>
public static bool IsVelCH5(BurstConfig burstConfig)
{
if (burstConfig.BeamSel.ToString().Contains("5"))
{
return true;
}

if (burstConfig.NBeams == 5)
{
return true;
}

return false;
}

/// <summary>
/// Removes the registration made in the constructor from the shared mediator.
/// </summary>
public void Dispose()
{
Mediator.Unregister(this);
}
}
}
