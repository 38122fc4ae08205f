/*
 * Builds a tabbed WPF view of live measurements from an instrument and can also record the raw
 * byte stream to a file. Init clears the tabs, starts a dedicated ThreadFiber and subscribes to
 * the instrument's raw, average and burst channels. Depending on the frequency series and the
 * deployment configuration, it adds one tab per shown data stream, each holding an
 * OnlineDataControl fed by a filtered subscription. Every channel callback runs on the fiber
 * thread and takes objectAccessLock, which Stop also takes, so display updates and file writes
 * never overlap with closing the file. The expected order is Init, then Start, then Stop;
 * DisposeSubscribers tears down the subscriptions and the fiber, and it runs again on the next
 * Init and at dispatcher shutdown.
 */
using Common.Logging;
using Calsatra.Core.Data.AD2CP.Serializer;
using Calsatra.Core.Data.Models;
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.Driver.AD2CP.Instrument;
using Calsatra.SeaConfig.Core;
using Calsatra.SeaConfig.Core.Misc;
using Retlang.Channels;
using Retlang.Fibers;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Calsatra.SeaConfig.ViewControls
{
    /// <summary>
    /// To show online data from an instrument.
    /// </summary>
    public partial class OnlineDataMainView : UserControl
    {
        #region [ Members ]
        /// <summary>
        /// Logger for start and stop failures and for the message written after a successful start.
        /// </summary>
        private readonly ILog log = LogManager.GetLogger(typeof(OnlineDataMainView));

        /// <summary>
        /// Shared lock taken by every channel callback and by Stop. The callbacks all run on the
        /// single fiber thread, so the lock mainly matters against Stop, which runs on the caller's
        /// thread and closes the stream.
        /// </summary>
        private object objectAccessLock = new object();
        /// <summary>
        /// Instrument passed to Init. Its channels feed the subscriptions, and Start and Stop drive
        /// its measurement.
        /// </summary>
        private IInstrument instrument;
        /// <summary>
        /// Dedicated thread on which all channel callbacks are delivered. It is created and started
        /// in Init and disposed in DisposeSubscribers.
        /// </summary>
        private ThreadFiber fiber;

        /// <summary>
        /// Subscription handles kept so that DisposeSubscribers can detach them. The raw one is
        /// always set by Init; the ones below stay null when Init creates no matching tab.
        /// </summary>
        private IDisposable rawDataSubscriber;
        private IDisposable avgDataSubscriber;
        /// <summary>
        /// Second-configuration average subscription, set only in the S55 branch.
        /// </summary>
        private IDisposable avgDataSubscriber2;
        private IDisposable burstDataSubscriber;
        /// <summary>
        /// Subscription feeding the interleaved 5-beam burst tab.
        /// </summary>
        private IDisposable interleavedDataSubscriber;

        /// <summary>
        /// Echo sounder subscriptions, one field per echo sounder index 0, 1 and 2, which
        /// correspond to Frequency1, Frequency2 and Frequency3.
        /// </summary>
        private IDisposable echoDataSubscriber1;
        private IDisposable echoDataSubscriber2;
        private IDisposable echoDataSubscriber3;

        /// <summary>
        /// Open only while recording is on, between Start and Stop. Null means OnRawData writes
        /// nothing.
        /// </summary>
        private FileStream rawDataWriteStream;

        /// <summary>
        /// Read by Init to decide which tabs to build and passed to the instrument by Start.
        /// </summary>
        private DeploymentConfig deploymentConfig;
        /// <summary>
        /// Supplies the frequency series used by Init, plus the record flag and output folder used
        /// by Start.
        /// </summary>
        private CoreContext coreContext;
        /// <summary>
        /// False until the configuration record has been written to the current file. Start resets
        /// it so that each new recording begins with that record.
        /// </summary>
        private bool configWritten;

        #endregion [ Members ]

        #region [ Constructors ]

        public OnlineDataMainView()
        {
            // Must run first, because it builds the controls declared in the markup of this
            // partial class, including the tab control that Init fills.
            InitializeComponent();

            // The handler is never removed, so at shutdown it may run after an explicit
            // DisposeSubscribers call; the null checks there make that second run do nothing.
            this.Dispatcher.ShutdownStarted += delegate (object d, EventArgs e) // WPF App Shut down need to manually call IDisposable to clean fiber
            {
                DisposeSubscribers();
            };
        }

        /// <summary>
        /// Release any resource or subscribers
        /// </summary>
        public void DisposeSubscribers()
        {
            // Each handle is disposed only if it was created, because Init adds most of them only
            // for certain configurations.
            if (rawDataSubscriber != null)
            {
                rawDataSubscriber.Dispose();
            }
            if (avgDataSubscriber != null)
            {
                avgDataSubscriber.Dispose();
            }
            if (avgDataSubscriber2 != null)
            {
                avgDataSubscriber2.Dispose();
            }
            if (burstDataSubscriber != null)
            {
                burstDataSubscriber.Dispose();
            }
            if (interleavedDataSubscriber != null)
            {
                interleavedDataSubscriber.Dispose();
            }
            if (echoDataSubscriber1 != null)
            {
                echoDataSubscriber1.Dispose();
            }
            if (echoDataSubscriber2 != null)
            {
                echoDataSubscriber2.Dispose();
            }
            if (echoDataSubscriber3 != null)
            {
                echoDataSubscriber3.Dispose();
            }
            // The subscriptions are detached first, and only then is the fiber that runs their
            // callbacks disposed.
            if (fiber != null)
            {
                fiber.Dispose();
            }
            // Clearing the fields makes a repeated call harmless and lets Init start from a clean
            // state.
            rawDataSubscriber = null;
            avgDataSubscriber = null;
            avgDataSubscriber2 = null;
            burstDataSubscriber = null;
            interleavedDataSubscriber = null;
            echoDataSubscriber1 = null;
            echoDataSubscriber2 = null;
            echoDataSubscriber3 = null;
            fiber = null;
        }
        #endregion [ Constructors ]

        #region [ Properties ]

        /// <summary>
        /// additional commands
        /// </summary>
        public string[] ExtDeploymentConfig { get; set; }

        #endregion [ Properties ]

        #region [ Methods ]

        /// <summary>
        /// Initialization must be called after intances are created
        /// </summary>
        public void Init(IInstrument instrument, DeploymentConfig deploymentConfig, CoreContext coreContext)
        {
            // Drops the previous fiber and subscriptions, so repeated Init calls do not leave old
            // callbacks feeding controls that are about to be removed from the tab control.
            DisposeSubscribers();
            // The old fiber was disposed just above, so a fresh one is created and started here,
            // before any Subscribe call uses it.
            fiber = new ThreadFiber();
            fiber.Start();

            this.instrument = instrument;
            this.deploymentConfig = deploymentConfig;
            this.coreContext = coreContext;

            // Index into PlanConfig, ProfileConfig, BurstConfig and EchoSounderConfig. The lambdas
            // below capture this variable itself, not its value at the moment they are created.
            int idx = 0;
            // Old tabs are removed so that each Init shows only the streams of the new
            // configuration.
            this.tabControl_OnlineDataView.Items.Clear();

            // Raw bytes are subscribed for every series before the switch, so recording works
            // whatever tabs are shown.
            rawDataSubscriber = instrument.RawDataChannel.Subscribe(fiber, (rawData) =>
            {
                lock (objectAccessLock)
                {
                    OnRawData(rawData);
                }
            });

            // Only S55 and S500 build tabs. Any other series reaches the default branch and throws
            // after the raw subscription is already in place.
            switch (coreContext.Series) // Signature 250, Signature 500, Signature 1000
            {
                // The first configuration gives an optional average tab; a second plan entry can
                // add a tab for the alternate or season profile.
                case InstrumentFreqSeries.S55:
                    idx = 0;

                    // Average Config, could be TLC in continuous
                    if (true == deploymentConfig.PlanConfig[idx].ProfileEnabled)
                    {
                        // Header priority: if alternate is enabled the header is FineProfile;
                        // otherwise, if season Enable1 is set, it is ProfileMain; otherwise the
                        // plain Average text stays.
                        TabItem tabAverage = new TabItem();
                        // Default header
                        tabAverage.Header = LocalizationHelper.GetValue("OnlineDataMainView.Average");
                        // Verify the context of profile for fine or max
                        if (deploymentConfig.AlternateConfig != null && true == deploymentConfig.AlternateConfig.Enable)
                        {
                            tabAverage.Header = LocalizationHelper.GetValue("OnlineDataMainView.FineProfile");
                        }
                        else if (deploymentConfig.SeasonConfig != null && true == deploymentConfig.SeasonConfig.Enable1)
                        {
                            tabAverage.Header = LocalizationHelper.GetValue("OnlineDataMainView.ProfileMain");
                        }

                        // Display settings come from ProfileConfig entry idx, while the
                        // measurement interval comes from PlanConfig entry idx.
                        OnlineDataSettings avgSettings = new OnlineDataSettings();
                        avgSettings.NSamplesPerMeasurement = deploymentConfig.ProfileConfig[idx].NPings;

                        avgSettings.BlankingDistance = deploymentConfig.ProfileConfig[idx].BlankingDistance;
                        avgSettings.CellSize = deploymentConfig.ProfileConfig[idx].CellSize;
                        avgSettings.NBeams = deploymentConfig.ProfileConfig[idx].NBeams;
                        avgSettings.NCells = deploymentConfig.ProfileConfig[idx].NCells;
                        avgSettings.VelocityRange = deploymentConfig.ProfileConfig[idx].VelocityRange;
                        avgSettings.MeasurementInterval = deploymentConfig.PlanConfig[idx].ProfileInterval;
                        avgSettings.CoordinateSystem = deploymentConfig.ProfileConfig[idx].CoordSystem;
                        OnlineDataControl avgDataControl = new OnlineDataControl();
                        avgDataControl.Init(avgSettings);

                        // Copies idx because the lambda would otherwise read idx after it is set
                        // to 1 below. With two plan entries, a record whose ActiveConfiguration is
                        // 0 reaches this control, and one with 1 reaches only the season tab.
                        int mainIdx = idx;
                        avgDataSubscriber = instrument.AvgDataChannel.Subscribe(fiber, (avgData) =>
                        {
                            if (avgData.SensorData.Status.ActiveConfiguration == mainIdx) // For multi-profile configure
                            {
                                // The lock is taken only for records that pass the configuration
                                // filter.
                                lock (objectAccessLock)
                                {
                                    avgDataControl.OnNewData(avgData.ProfileData, avgData.SensorData);
                                }
                            }
                        });
                        tabAverage.Content = avgDataControl;

                        this.tabControl_OnlineDataView.Items.Add(tabAverage);
                    }
                    // Season Configuration
                    if (deploymentConfig.PlanConfig.Count() > 1)
                    {
                        idx = 1; // Second Configuration 
                        // Set when neither alternate nor season mode is on; in that case the
                        // second plan entry gets no tab and no subscription.
                        bool bHide = false;
                        TabItem tabSeason = new TabItem();

                        // Verify the context of profile for fine or max
                        if (deploymentConfig.AlternateConfig != null && true == deploymentConfig.AlternateConfig.Enable)
                        {
                            tabSeason.Header = LocalizationHelper.GetValue("OnlineDataMainView.CoarseProfile");
                        }
                        else if (deploymentConfig.SeasonConfig != null && true == deploymentConfig.SeasonConfig.Enable1)
                        {
                            tabSeason.Header = LocalizationHelper.GetValue("OnlineDataMainView.ProfileSeason");
                        }
                        else
                        {
                            bHide = true; // For single profile season configure
                        }
                        if (!bHide)
                        {
                            // Same mapping as the first tab, but from entry 1, so ProfileConfig
                            // must also have at least two entries or the indexing fails.
                            OnlineDataSettings avgSettings = new OnlineDataSettings();
                            avgSettings.NSamplesPerMeasurement = deploymentConfig.ProfileConfig[idx].NPings;

                            avgSettings.BlankingDistance = deploymentConfig.ProfileConfig[idx].BlankingDistance;
                            avgSettings.CellSize = deploymentConfig.ProfileConfig[idx].CellSize;
                            avgSettings.NBeams = deploymentConfig.ProfileConfig[idx].NBeams;
                            avgSettings.NCells = deploymentConfig.ProfileConfig[idx].NCells;
                            avgSettings.VelocityRange = deploymentConfig.ProfileConfig[idx].VelocityRange;
                            avgSettings.MeasurementInterval = deploymentConfig.PlanConfig[idx].ProfileInterval;
                            avgSettings.CoordinateSystem = deploymentConfig.ProfileConfig[idx].CoordSystem;
                            OnlineDataControl avgDataControl = new OnlineDataControl();
                            avgDataControl.Init(avgSettings);

                            avgDataSubscriber2 = instrument.AvgDataChannel.Subscribe(fiber, (avgData) =>
                            {
                                // Nothing in the S55 branch changes idx after it is set to 1, so
                                // this filter keeps only second-configuration records.
                                if (avgData.SensorData.Status.ActiveConfiguration == idx)
                                {
                                    lock (objectAccessLock)
                                    {
                                        avgDataControl.OnNewData(avgData.ProfileData, avgData.SensorData);
                                    }
                                }
                            });
                            tabSeason.Content = avgDataControl;

                            this.tabControl_OnlineDataView.Items.Add(tabSeason);
                        }
                    }
                    break;
                case InstrumentFreqSeries.S500: // Signature 500, 1000
                    // Used if average config, there could be option for TLC
                    idx = 0;
                    // Unlike S55, the average tab here always uses the AverageData header and also
                    // carries the altimeter flag into the settings.
                    if (true == deploymentConfig.PlanConfig[idx].ProfileEnabled)
                    {
                        OnlineDataSettings avgSettings = new OnlineDataSettings();
                        avgSettings.NSamplesPerMeasurement = deploymentConfig.ProfileConfig[idx].NPings;

                        avgSettings.BlankingDistance = deploymentConfig.ProfileConfig[idx].BlankingDistance;
                        avgSettings.CellSize = deploymentConfig.ProfileConfig[idx].CellSize;
                        avgSettings.NBeams = deploymentConfig.ProfileConfig[idx].NBeams;
                        avgSettings.NCells = deploymentConfig.ProfileConfig[idx].NCells;
                        avgSettings.VelocityRange = deploymentConfig.ProfileConfig[idx].VelocityRange;
                        avgSettings.MeasurementInterval = deploymentConfig.PlanConfig[idx].ProfileInterval;
                        avgSettings.CoordinateSystem = deploymentConfig.ProfileConfig[idx].CoordSystem;
                        avgSettings.Altimeter = deploymentConfig.ProfileConfig[idx].Altimeter;
                        OnlineDataControl avgDataControl = new OnlineDataControl();
                        avgDataControl.Init(avgSettings);

                        avgDataSubscriber = instrument.AvgDataChannel.Subscribe(fiber, (avgData) =>
                        {
                            if (avgData.SensorData.Status.ActiveConfiguration == idx) // For multi-profile configure
                            {
                                lock (objectAccessLock)
                                {
                                    avgDataControl.OnNewData(avgData.ProfileData, avgData.SensorData);
                                }
                            }
                        });
                        TabItem tabAverage = new TabItem();
                        tabAverage.Header = LocalizationHelper.GetValue("OnlineDataMainView.AverageData");
                        tabAverage.Content = avgDataControl;
                        this.tabControl_OnlineDataView.Items.Add(tabAverage);
                    }
                    // Burst configuration
                    if (deploymentConfig.BurstConfig != null && deploymentConfig.PlanConfig[idx].BurstEnabled)
                    {
                        // DisableVelocity suppresses only the regular burst tab. The interleaved
                        // and echo sounder tabs below are decided independently of it.
                        bool bShow = !deploymentConfig.BurstConfig[idx].DisableVelocity;
                        // Either high-resolution flag counts here, but the value is used only to
                        // choose tab headers.
                        bool isHighResolution = deploymentConfig.BurstConfig[idx].HighResolution || deploymentConfig.BurstConfig[idx].HighResolution5;
                        bool isEchoSounder = deploymentConfig.BurstConfig[idx].EchoSounder;
                        bool isBottomTrack = deploymentConfig.BurstConfig[idx].BottomTrack;
                        // 5-Beam Mode may be enabled on the vertical beam, BT only, or all 4 beams
                        bool isInterleaved5Beam = deploymentConfig.BurstConfig[idx].NBeams == 5;
                        // Caps the regular burst display at four beams. For example, NBeams 5
                        // shows 4 beams here while isInterleaved5Beam adds a separate single-beam
                        // tab; NBeams 1 stays 1.
                        ushort nBeams = Math.Min(deploymentConfig.BurstConfig[idx].NBeams, (ushort)4);  // Dispaly a max of 4 beams


                        if (bShow)
                        {
                            OnlineDataSettings burstSettings = new OnlineDataSettings();
                            // Sample rate and samples per measurement come from the burst entry;
                            // the interval comes from the plan's BurstInterval.
                            burstSettings.NSamplesPerSecond = deploymentConfig.BurstConfig[idx].SamplingRate;
                            burstSettings.NSamplesPerMeasurement = (int)deploymentConfig.BurstConfig[idx].NSamples;

                            burstSettings.NBeams = nBeams;
                            // Cell geometry comes from BurstHrConfig only when HighResolution is
                            // set. HighResolution5 alone keeps the regular burst geometry for this
                            // tab.
                            if (deploymentConfig.BurstConfig[idx].HighResolution)
                            {
                                burstSettings.BlankingDistance = deploymentConfig.BurstHrConfig[idx].BlankingDistance;
                                burstSettings.CellSize = deploymentConfig.BurstHrConfig[idx].CellSize;
                                burstSettings.NCells = deploymentConfig.BurstHrConfig[idx].NCells;
                            }
                            else
                            {
                                burstSettings.BlankingDistance = deploymentConfig.BurstConfig[idx].BlankingDistance;
                                burstSettings.CellSize = deploymentConfig.BurstConfig[idx].CellSize;
                                burstSettings.NCells = deploymentConfig.BurstConfig[idx].NCells;
                            }
                            burstSettings.VelocityRange = deploymentConfig.BurstConfig[idx].VelocityRange;
                            burstSettings.MeasurementInterval = deploymentConfig.PlanConfig[idx].BurstInterval;
                            burstSettings.CoordinateSystem = deploymentConfig.BurstConfig[idx].CoordSystem;
                            // The altimeter flag is passed for the regular burst tab but not for
                            // the interleaved or echo sounder tabs.
                            burstSettings.Altimeter = deploymentConfig.BurstConfig[idx].Altimeter;

                            OnlineDataControl burstDataControl = new OnlineDataControl();
                            burstDataControl.Init(burstSettings);

                            // The interleaved and echo sounder tabs subscribe to the same burst
                            // channel and pick other subtypes. Checking both the configuration
                            // index and the subtype keeps each record type in its own tab.
                            burstDataSubscriber = instrument.BurstDataChannel.Subscribe(fiber, (burstData) =>
                            {
                                if (burstData.SensorData.Status.ActiveConfiguration == idx)
                                {
                                    lock (objectAccessLock)
                                    {
                                        if (burstData.RawData.Type.SubType == DataBlockTypes.Ad2cpBurstV3.SubType)
                                        {
                                            burstDataControl.OnNewData(burstData.ProfileData, burstData.SensorData);
                                        }
                                    }
                                }
                            });
                            TabItem tabBurstData = new TabItem();
                            // The HR header appears only for single-beam high-resolution bursts. A
                            // high-resolution burst with 4 beams is still titled Burst data.
                            tabBurstData.Header = isHighResolution && nBeams == 1 ? "Burst HR data" : "Burst data";
                            tabBurstData.Content = burstDataControl;

                            this.tabControl_OnlineDataView.Items.Add(tabBurstData);
                        }
                        if (isInterleaved5Beam)
                        {
                            OnlineDataSettings burstSettings = new OnlineDataSettings();
                            burstSettings.NSamplesPerSecond = deploymentConfig.BurstConfig[idx].SamplingRate;
                            burstSettings.NSamplesPerMeasurement = (int)deploymentConfig.BurstConfig[idx].NSamples;

                            burstSettings.NBeams = 1; // 5-beam mode is not yet supported for display
                            // Here either high-resolution flag selects the BurstHrConfig geometry,
                            // unlike the regular burst tab above.
                            if (deploymentConfig.BurstConfig[idx].HighResolution || deploymentConfig.BurstConfig[idx].HighResolution5)
                            {
                                burstSettings.BlankingDistance = deploymentConfig.BurstHrConfig[idx].BlankingDistance;
                                burstSettings.CellSize = deploymentConfig.BurstHrConfig[idx].CellSize;
                                burstSettings.NCells = deploymentConfig.BurstHrConfig[idx].NCells;
                            }
                            else
                            {
                                burstSettings.BlankingDistance = deploymentConfig.BurstConfig[idx].BlankingDistance;
                                burstSettings.CellSize = deploymentConfig.BurstConfig[idx].CellSize;
                                burstSettings.NCells = deploymentConfig.BurstConfig[idx].NCells;
                            }
                            burstSettings.VelocityRange = deploymentConfig.BurstConfig[idx].VelocityRange;
                            burstSettings.MeasurementInterval = deploymentConfig.PlanConfig[idx].BurstInterval;
                            burstSettings.CoordinateSystem = deploymentConfig.BurstConfig[idx].CoordSystem;

                            OnlineDataControl onlineInterveavedDataControl = new OnlineDataControl();
                            onlineInterveavedDataControl.Init(burstSettings);


                            // This filter checks only the subtype, not ActiveConfiguration, so
                            // interleaved records from any configuration reach this control.
                            interleavedDataSubscriber = instrument.BurstDataChannel.Subscribe(fiber, (burstData) =>
                            {
                                lock (objectAccessLock)
                                {
                                    if (burstData.RawData.Type.SubType == DataBlockTypes.Ad2cpInterleavedBeam5BurstV3.SubType)
                                    {
                                        onlineInterveavedDataControl.OnNewData(burstData.ProfileData, burstData.SensorData);
                                    }
                                }
                            });
                            TabItem tabBurstData = new TabItem();
                            tabBurstData.Header = isHighResolution ? "IBurst HR data" : "IBurst data";
                            tabBurstData.Content = onlineInterveavedDataControl;

                            this.tabControl_OnlineDataView.Items.Add(tabBurstData);
                        }
                        // A zero Frequency1 means no tabs for the first echo sounder frequency.
                        // Otherwise, one tab is made per frequency bin.
                        if (isEchoSounder && deploymentConfig.EchoSounderConfig[idx].Frequency1 != 0)
                        {
                            ushort echoFreq = deploymentConfig.EchoSounderConfig[idx].Frequency1;
                            ushort bins = deploymentConfig.EchoSounderConfig[idx].NBinFreq1;
                            // NBinFreq1 of zero creates no tab, even when the frequency is set.
                            for (int i = 0; i < bins; i++)
                            {
                                // Echo tabs take their timing from the burst entry and plan, but
                                // use one beam and the cell geometry of EchoSounderConfig.
                                OnlineDataSettings echoSettings = new OnlineDataSettings() { EchoSounder = true };
                                echoSettings.MeasurementInterval = deploymentConfig.PlanConfig[idx].BurstInterval;
                                echoSettings.NSamplesPerSecond = deploymentConfig.BurstConfig[idx].SamplingRate;
                                echoSettings.NSamplesPerMeasurement = (int)deploymentConfig.BurstConfig[idx].NSamples;
                                echoSettings.CoordinateSystem = deploymentConfig.BurstConfig[idx].CoordSystem;

                                echoSettings.BlankingDistance = deploymentConfig.EchoSounderConfig[idx].BlankingDistance;
                                echoSettings.CellSize = deploymentConfig.EchoSounderConfig[idx].CellSize;
                                echoSettings.NBeams = 1;
                                echoSettings.NCells = deploymentConfig.EchoSounderConfig[idx].NCells;

                                OnlineDataControl onlineEchoDataControl = new OnlineDataControl();
                                onlineEchoDataControl.Init(echoSettings);

                                // Declared inside the loop so that each lambda captures its own
                                // 1-based bin number; the tab title uses the same number.
                                int freqBin = i + 1;
                                echoDataSubscriber1 = instrument.BurstDataChannel.Subscribe(fiber, (burstData) =>
                                {
                                    lock (objectAccessLock)
                                    {
                                        if (burstData.RawData.Type.SubType == DataBlockTypes.Ad2cpEchoSounderV3.SubType)
                                        {
                                            // EchoSounderIndex 0 routes records to the Frequency1
                                            // tabs. The blocks below use 1 and 2 for Frequency2
                                            // and Frequency3.
                                            if (burstData.ProfileData.Status.EchoSounderIndex == 0)
                                            {
                                                // The record's bin is zero-based. With NBinFreq1 of
                                                // 3, the tabs are Bin 1 to Bin 3, and a record
                                                // carrying bin 2 lands in Bin 3.
                                                if (burstData.ProfileData.Status.EchoSounderFreqBin + 1 == freqBin)
                                                {
                                                    onlineEchoDataControl.OnNewData(burstData.ProfileData, burstData.SensorData);
                                                }
                                            }
                                        }
                                    }
                                });
                                // Title joins the echo index, the frequency value with a kHz label
                                // and the bin; a Frequency1 of 70 in its second bin gives Echo 1
                                // 70 kHz Bin 2.
                                TabItem tabEchoData = new TabItem() { Header = "Echo 1 " + echoFreq + " kHz Bin " + freqBin, Content = onlineEchoDataControl };
                                this.tabControl_OnlineDataView.Items.Add(tabEchoData);
                            }
                        }
                        // Same per-bin construction as for Frequency1, using NBinFreq2 and echo
                        // sounder index 1.
                        if (isEchoSounder && deploymentConfig.EchoSounderConfig[idx].Frequency2 != 0)
                        {
                            ushort echoFreq = deploymentConfig.EchoSounderConfig[idx].Frequency2;
                            ushort bins = deploymentConfig.EchoSounderConfig[idx].NBinFreq2;
                            for (int i = 0; i < bins; i++)
                            {

                                OnlineDataSettings echoSettings = new OnlineDataSettings() { EchoSounder = true };
                                echoSettings.MeasurementInterval = deploymentConfig.PlanConfig[idx].BurstInterval;
                                echoSettings.NSamplesPerSecond = deploymentConfig.BurstConfig[idx].SamplingRate;
                                echoSettings.NSamplesPerMeasurement = (int)deploymentConfig.BurstConfig[idx].NSamples;
                                echoSettings.CoordinateSystem = deploymentConfig.BurstConfig[idx].CoordSystem;

                                echoSettings.BlankingDistance = deploymentConfig.EchoSounderConfig[idx].BlankingDistance;
                                echoSettings.CellSize = deploymentConfig.EchoSounderConfig[idx].CellSize;
                                echoSettings.NBeams = 1;
                                echoSettings.NCells = deploymentConfig.EchoSounderConfig[idx].NCells;

                                OnlineDataControl onlineEchoDataControl = new OnlineDataControl();
                                onlineEchoDataControl.Init(echoSettings);

                                int freqBin = i + 1;
                                echoDataSubscriber2 = instrument.BurstDataChannel.Subscribe(fiber, (burstData) =>
                                {
                                    lock (objectAccessLock)
                                    {
                                        if (burstData.RawData.Type.SubType == DataBlockTypes.Ad2cpEchoSounderV3.SubType)
                                        {
                                            if (burstData.ProfileData.Status.EchoSounderIndex == 1)
                                            {
                                                if (burstData.ProfileData.Status.EchoSounderFreqBin + 1 == freqBin)
                                                {
                                                    onlineEchoDataControl.OnNewData(burstData.ProfileData, burstData.SensorData);
                                                }
                                            }
                                        }
                                    }
                                });

                                TabItem tabEchoData = new TabItem() { Header = "Echo 2 " + echoFreq + " kHz Bin " + freqBin, Content = onlineEchoDataControl };
                                this.tabControl_OnlineDataView.Items.Add(tabEchoData);
                            }
                        }
                        // Same pattern for the third frequency, using NBinFreq3 and echo sounder
                        // index 2.
                        if (isEchoSounder && deploymentConfig.EchoSounderConfig[idx].Frequency3 != 0)
                        {
                            ushort echoFreq = deploymentConfig.EchoSounderConfig[idx].Frequency3;
                            ushort bins = deploymentConfig.EchoSounderConfig[idx].NBinFreq3;
                            for (int i = 0; i < bins; i++)
                            {
                                OnlineDataSettings echoSettings = new OnlineDataSettings() { EchoSounder = true };
                                echoSettings.MeasurementInterval = deploymentConfig.PlanConfig[idx].BurstInterval;
                                echoSettings.NSamplesPerSecond = deploymentConfig.BurstConfig[idx].SamplingRate;
                                echoSettings.NSamplesPerMeasurement = (int)deploymentConfig.BurstConfig[idx].NSamples;
                                echoSettings.CoordinateSystem = deploymentConfig.BurstConfig[idx].CoordSystem;

                                echoSettings.BlankingDistance = deploymentConfig.EchoSounderConfig[idx].BlankingDistance;
                                echoSettings.CellSize = deploymentConfig.EchoSounderConfig[idx].CellSize;
                                echoSettings.NBeams = 1;
                                echoSettings.NCells = deploymentConfig.EchoSounderConfig[idx].NCells;

                                OnlineDataControl onlineEchoDataControl = new OnlineDataControl();
                                onlineEchoDataControl.Init(echoSettings);

                                int freqBin = i + 1;
                                echoDataSubscriber3 = instrument.BurstDataChannel.Subscribe(fiber, (burstData) =>
                                {
                                    lock (objectAccessLock)
                                    {
                                        if (burstData.RawData.Type.SubType == DataBlockTypes.Ad2cpEchoSounderV3.SubType)
                                        {
                                            if (burstData.ProfileData.Status.EchoSounderIndex == 2)
                                            {
                                                if (burstData.ProfileData.Status.EchoSounderFreqBin + 1 == freqBin)
                                                {
                                                    onlineEchoDataControl.OnNewData(burstData.ProfileData, burstData.SensorData);
                                                }
                                            }
                                        }
                                    }
                                });

                                TabItem tabEchoData = new TabItem() { Header = "Echo 3 " + echoFreq + " kHz Bin " + freqBin, Content = onlineEchoDataControl };
                                this.tabControl_OnlineDataView.Items.Add(tabEchoData);
                            }
                        }
                    }
                    break;
                default:
                    throw new Exception("Plan can not be null.");
            }
            // The first tab is whichever was added first, so the order of the Add calls above
            // decides what the user sees on opening.
            this.tabControl_OnlineDataView.SelectedIndex = 0; // Display first by default
        }

        /// <summary>
        /// Start measure online and save the data into a file is option is selected 
        /// </summary>
        public bool Start()
        {
            // When recording is off, no file is opened and OnRawData writes nothing.
            if (coreContext.RecordOnlineData)
            {
                // The folder is listed once, so the name search below checks only against this
                // snapshot.
                string[] files = Directory.GetFiles(coreContext.OnlineDataPath);
                // Starts at -1 so that the first candidate uses serial 0.
                int serial = -1;
                SignatureFileName[] sigFileName;
                // To avoid overwrite the existing file and using a number of multiple titles to be able to record small data files for all title combinations
                do
                {
                    serial = serial + 1;
                    // Each try builds names from the current time, the instrument serial number
                    // and the counter. The loop stops at the first counter whose data name and
                    // configuration name both differ from every listed file; if serial 0's data
                    // name exists, serial 1 is tried next.
                    sigFileName = FileNameHelper.GetDataFileName(string.Format("{0:yyyyMMddTHHmmss}", DateTime.Now), (int)instrument.Configuration.BBPInfo.Id.SerialNumber, serial, 1);
                } while (files.Any(x => Path.GetFileName(x) == sigFileName[0].DataName || Path.GetFileName(x) == sigFileName[0].CFGName));

                // Only the data name from the search is created; FileMode.Create would replace a
                // file of that name if one appeared after the listing.
                rawDataWriteStream = new FileStream(Path.Combine(coreContext.OnlineDataPath, sigFileName[0].DataName), FileMode.Create, FileAccess.Write);
            }

            // Reset before starting, so the first raw block of this recording writes the
            // configuration record ahead of itself.
            configWritten = false;

            try
            {
                // ExtDeploymentConfig is sent along with the configuration and is null unless a
                // caller set it.
                instrument.StartDeploymentTest(deploymentConfig, ExtDeploymentConfig);
            }
            catch (Exception ex)
            {
                // The failure is logged, shown in a message box and reported through the false
                // result instead of being rethrown.
                log.Error(ex.Message, ex);
                MessageBox.Show(ex.Message);
                return false;
            }

            log.Info("Deployed and start to measure online");
            return true;
        }

        /// <summary>
        /// Write configuration at the beginning of the file
        /// </summary>
        public void WriteConfig()
        {
            // Without an open stream nothing is written, yet the flag below is still set.
            if (rawDataWriteStream != null)
            {
                // Wraps the instrument's configuration text in a string record with ID 16 and
                // serializes it as a data packet, so the file opens with the configuration before
                // the raw blocks.
                byte[] stringData = AD2CPDataPacket.Serialize(new StringDataRecord() { ID = 16, Content = instrument.ConfigStr });
                rawDataWriteStream.Write(stringData, 0, stringData.Length);
            }
            configWritten = true;
        }

        /// <summary>
        /// optional save raw data to a file
        /// </summary>
        public void OnRawData(byte[] data)
        {
            // When called from the raw subscription, this runs on the fiber thread under
            // objectAccessLock, so Stop cannot close the stream between this check and the writes.
            if (rawDataWriteStream != null)
            {
                if (!configWritten)
                {
                    WriteConfig(); // configuration only be saved once
                }
                // Bytes are appended exactly as received, with no framing added, after the single
                // configuration record.
                rawDataWriteStream.Write(data, 0, data.Length);
            }

        }

        /// <summary>
        /// Stop the measurement
        /// </summary>
        public void Stop()
        {
            // Subscriptions and the fiber are not disposed here; that happens in
            // DisposeSubscribers or on the next Init.
            try
            {
                // Taking the same lock as the callbacks lets a write in progress finish before the
                // instrument stops and the stream closes. Callbacks that arrive meanwhile wait,
                // then find the stream null.
                lock (objectAccessLock)
                {
                    instrument.Stop(false);
                    if (rawDataWriteStream != null)
                    {
                        rawDataWriteStream.Dispose();
                        // Nulling the field makes later raw callbacks skip writing and lets Stop
                        // run again without disposing the stream twice.
                        rawDataWriteStream = null;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the caller gets no signal that stopping
                // failed.
                log.Error("exception when Stop", ex);
            }
        }

        /// <summary>
        /// Builds a 5-beam burst from a 4-beam burst and a vertical-beam burst. It clones the
        /// 4-beam record, sets NBeams to 5, and replaces its velocity, amplitude and correlation
        /// arrays with arrays of 5 × NCells entries that hold the four-beam values first and the
        /// vertical values after them. With NCells 20, the four-beam velocity fills indices 0 to 79
        /// and the vertical beam fills 80 to 99.
        /// </summary>
        private BurstData GenerateCombinedBurstData(BurstData burst4Beams, BurstData burstVerticalBeam)
        {
            // Everything except the beam count and the three arrays comes from the 4-beam record,
            // including its sensor data.
            BurstData combinedBurst = (BurstData)burst4Beams.Clone();

            // Indicate N beams is 5
            combinedBurst.ProfileData.NBeams = 5;

            // Concatenate velocity
            float[] combinedVelocity = new float[5 * burst4Beams.ProfileData.NCells];
            // The target is sized from the 4-beam NCells, so the two source arrays together must
            // fit in 5 × NCells entries; if they do not, Array.Copy throws.
            Array.Copy(combinedBurst.ProfileData.Velocity, 0, combinedVelocity, 0,
                combinedBurst.ProfileData.Velocity.Count()); // Copy first 4 beam data
            // Vertical data starts right after the last four-beam value, so its offset is the
            // four-beam array length, 4 × NCells when that array is full.
            Array.Copy(burstVerticalBeam.ProfileData.Velocity, 0, combinedVelocity,
                combinedBurst.ProfileData.Velocity.Count(), burstVerticalBeam.ProfileData.Velocity.Count()); // Copy 5th beam data
            combinedBurst.ProfileData.Velocity = combinedVelocity;

            // Concatenate amplitude
            byte[] combinedAmplitude = new byte[5 * burst4Beams.ProfileData.NCells];
            // Amplitude uses the same layout and size rule as velocity: four beams first, then the
            // vertical beam.
            Array.Copy(combinedBurst.ProfileData.Amplitude, 0, combinedAmplitude, 0,
                combinedBurst.ProfileData.Amplitude.Count()); // Copy first 4 beam data
            Array.Copy(burstVerticalBeam.ProfileData.Amplitude, 0, combinedAmplitude,
                combinedBurst.ProfileData.Amplitude.Count(), burstVerticalBeam.ProfileData.Amplitude.Count()); // Copy 5th beam data
            combinedBurst.ProfileData.Amplitude = combinedAmplitude;

            // Concatenate correlation
            byte[] combinedCorrelation = new byte[5 * burst4Beams.ProfileData.NCells];
            // Correlation follows the same layout, so index k × NCells + c still addresses beam k,
            // cell c, with the vertical beam as k = 4.
            Array.Copy(combinedBurst.ProfileData.Correlation, 0, combinedCorrelation, 0,
                combinedBurst.ProfileData.Correlation.Count()); // Copy first 4 beam data
            Array.Copy(burstVerticalBeam.ProfileData.Correlation, 0, combinedCorrelation,
                combinedBurst.ProfileData.Correlation.Count(), burstVerticalBeam.ProfileData.Correlation.Count()); // Copy 5th beam data
            combinedBurst.ProfileData.Correlation = combinedCorrelation;

            return combinedBurst;
        }
        #endregion // end of [ Methods ]
    }
}
