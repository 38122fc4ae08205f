/*
 * Loads deployment files and downloads files from the web for the UI. The path-based loader reads
 * a deployment config through the registered file service. It rejects files newer than the
 * software, fills values missing from older files, and rewrites legacy application flags. The
 * dialog-based loader lets the user pick a file, delegates to the path-based one, and remembers
 * the folder only on success. WebTools.Download runs an asynchronous download behind a modal
 * progress window that closes when the download finishes.
 */
#region Namespaces

using CommonServiceLocator;

using Calsatra.Core.Common;
using Calsatra.SeaConfig.Core.DeployWizardModel;
using Calsatra.SeaConfig.Core.Misc;
using Calsatra.SeaConfig.Core.Model;
using Calsatra.SeaConfig.Core.Service;
using Calsatra.SeaConfig.ViewControls;

using System;
using System.Net;
using System.Windows;
using System.Windows.Input;

using Application = Calsatra.SeaConfig.Core.DeployWizardModel.Application;

#endregion Namespaces

namespace Calsatra.SeaConfig.StndApp
{
    #region Class: UIService

    public class UIService
    {
        #region Fields

        private static readonly Common.Logging.ILog log = Common.Logging.LogManager.GetLogger(typeof(UIService));

        #endregion Fields

        #region Public methods

        public static bool LoadAppDeployFromDiskDriver(out AppBasedDeployConfig loadedAppDeployConfig, string fileName)
        {
            loadedAppDeployConfig = null;
            // Resolved through the service locator, so an IDeployFileService must be registered
            // before this runs.
            IDeployFileService deployFileService = ServiceLocator.Current.GetInstance<IDeployFileService>();
            try
            {
                loadedAppDeployConfig = deployFileService.LoadFromFile<AppBasedDeployConfig>(fileName);
            }
            catch (UnrecognizedContentException ex)
            {
                // Both catch blocks log the error and show the same message box, and the method
                // returns false.
                log.Error(ex.Message, ex);

                MessageBox.Show(fileName + Environment.NewLine + Environment.NewLine + ex.Message, "Deployment planning", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);

                MessageBox.Show(fileName + Environment.NewLine + Environment.NewLine + ex.Message, "Deployment planning", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }


            // Only files newer than the software are rejected. For example, a file at version 3
            // fails when CurrentVersion is 2, while versions up to and including 2 load. On this
            // path the out value is still set even though false is returned.
            if (loadedAppDeployConfig.Version > AppBasedDeployConfig.CurrentVersion)
            {
                MessageBox.Show(fileName + Environment.NewLine + Environment.NewLine + "The version of the deployment file is not compatible" + Environment.NewLine + "with the version of the software you are running." + Environment.NewLine + Environment.NewLine + "Please update to the latest software version." + Environment.NewLine, "Deployment planning", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            // Older files may lack the firmware version in the model, so the raw file content is
            // searched for it.
            if (loadedAppDeployConfig.InstrumentId.FWVersion == null)
            {
                // Try to load from serialized xml conf file content ( Backward compatible )
                string fw = deployFileService.FindInFile(fileName, "FWVersion");
                if (fw != null)
                {
                    // The text found is read as a whole-number major version with minor 0; for
                    // example "4" becomes 4.0.
                    loadedAppDeployConfig.InstrumentId.FWVersion = new Version(int.Parse(fw), 0);
                }
            }

            // Backward compat
            loadedAppDeployConfig.BatteryCombo ??= BatteryCombo.DefaultFrom(loadedAppDeployConfig.InstrumentId.InstrumentType);

            // Null entries are skipped. Each legacy combined flag is split into its parts; for
            // example, BurstMonPrePostSampling becomes Burst plus AwacLikePrePostSample.
            foreach (var appConfig in loadedAppDeployConfig.ApplicationConfig)
            {
                if (appConfig != null)
                {
                    if (appConfig.Application.HasFlag(Application.BurstMonPrePostSampling))
                    {
                        appConfig.Application = appConfig.Application.RemoveFlag(Application.BurstMonPrePostSampling);
                        appConfig.Application = appConfig.Application.AddFlag(Application.Burst);
                        appConfig.Application = appConfig.Application.AddFlag(Application.AwacLikePrePostSample);
                    }

                    if (appConfig.Application.HasFlag(Application.ContMonPrePostSampling))
                    {
                        appConfig.Application = appConfig.Application.RemoveFlag(Application.ContMonPrePostSampling);
                        appConfig.Application = appConfig.Application.AddFlag(Application.ContinuousMode);
                        appConfig.Application = appConfig.Application.AddFlag(Application.AwacLikePrePostSample);
                    }
                }
            }

            return true;
        }

        public static bool LoadAppDeployFromDiskDriver(out AppBasedDeployConfig loadedAppDeployConfig, out string selectedFileName)
        {
            loadedAppDeployConfig = null;
            selectedFileName = "";

            // An empty remembered folder falls back to the core deployment config path.
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog
            {
                Multiselect = false,
                InitialDirectory = Properties.Settings.Default.LastOpenedDeploymentFolder == "" ? App.CoreContext.DeployConfigPath : Properties.Settings.Default.LastOpenedDeploymentFolder,
                Filter = "AD2CP Deployment Files (.deploy)|*.deploy"
            };
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (!LoadAppDeployFromDiskDriver(out loadedAppDeployConfig, openFileDialog.FileName))
                {
                    return false;
                }
                selectedFileName = openFileDialog.FileName;
                // The folder is remembered only after a successful load. It is set in memory and
                // written to disk only when the settings are saved.
                Properties.Settings.Default.LastOpenedDeploymentFolder = System.IO.Path.GetDirectoryName(selectedFileName);
                return true;
            }
            // Cancelling the dialog returns false with an empty file name.
            return false;
        }

        #endregion Public methods
    }

    #endregion Class: UIService

    #region Class: WebTools

    public static class WebTools
    {
        #region Fields

        #endregion Fields

        #region Constructors

        static WebTools()
        {
        }

        #endregion Constructors

        #region Public methods

        /// <summary>
        /// Blocks the caller until the download ends, because the progress window is shown modally
        /// and the completion handler closes it.
        /// </summary>
        public static void Download(Window owner, string url, string pathName, string progressTitle)
        {
            ProgressWindow progressWindow = new ProgressWindow
            {
                Owner = owner,
                Title = progressTitle
            };

            // Started from the UI thread, WebClient raises its progress and completion events on
            // that thread, so the handlers can touch windows and the cursor directly.
            WebClient webClient = new WebClient();
            // Completion handler
            webClient.DownloadFileCompleted += (sender, e) =>
            {
                if (e.Cancelled)
                {
                    MessageBox.Show("Download cancelled!", progressTitle);
                    // Delete file
                    System.IO.File.Delete(pathName);
                }
                else if (e.Error != null)
                {
                    MessageBox.Show("Download failed!" + Environment.NewLine + e.Error.Message, progressTitle);
                    if (System.IO.File.Exists(pathName))
                    {
                        System.IO.File.Delete(pathName);
                    }
                }
                else
                {
                    MessageBox.Show("Download completed!", progressTitle);
                    // On success, the folder that contains the downloaded file is opened through
                    // the shell.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(System.IO.Path.GetDirectoryName(pathName)) { UseShellExecute = true });
                }
                progressWindow.Close();
            };

            // Progress handler
            webClient.DownloadProgressChanged += (sender, e) =>
            {
                // The first progress report clears the wait cursor set before the download
                // started.
                Mouse.OverrideCursor = null;
                progressWindow.Update(e.ProgressPercentage, "Downloading...");
            };

            // Begin the download process. The wait cursor is shown until the first progress is reported.
            Mouse.OverrideCursor = Cursors.Wait;
            // The download starts before ShowDialog, and its events are handled while the modal
            // window pumps messages.
            webClient.DownloadFileAsync(new Uri(url), pathName);
            progressWindow.SetDescription(LocalizationHelper.GetValue("ConnectingPleaseWaitMayTakeSeveralMinutes"));
            // Returns only after the completion handler closes the window.
            progressWindow.ShowDialog();
        }

        #endregion Public methods
    }

    #endregion Class: WebTools
}
