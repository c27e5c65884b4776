/*
 * Prepares directories, the shared application log and settings on launch, then shows the main
 * window, whose closing logs the exit and shuts down the Windows App SDK bootstrap.
 */
using Microsoft.UI.Xaml;

using TalvaTo.App.Detector;
using TalvaTo.App.Log;
using TalvaTo.Ignition.Code;

using TalvaTo.Tarmac.Code.Settings;

using System;
using System.ServiceModel.Description;

namespace TalvaTo.Tarmac
{
    public partial class App : Application
    {
        private Window m_window;
        public App()
        {
            this.InitializeComponent();
        }

        protected override void OnLaunched(Microsoft.UI.Xaml.LaunchActivatedEventArgs args)
        {
            // Directories must exist before the log file is opened on the next line.
            TarmacDirectories.EnsureDirectoryExistence();
            TalvaToLog.ApplicationLog = new TalvaToLog(TarmacDirectories.LogFilename, "Tarmac", false);

            TarmacAppSettings.Load();
            TarmacAppSettings.ApplyRunAtLogon();

            m_window = new MainWindow();
            m_window.Closed += (sender, e) => OnExit();
            m_window.Activate();

            TalvaToLog.ApplicationLog?.LogInformation("Tarmac started", String.Empty);
        }

        /// <summary>
        /// Created once with the class and shared by every caller of this static property.
        /// </summary>
        public static TalvaToDetector Detector { get; } = new TalvaToDetector();

        protected void OnExit()
        {
            TalvaToLog.ApplicationLog?.LogInformation("Tarmac exited", String.Empty);
            // Runs after the exit message, so logging still works before the runtime dependency is
            // released.
            Microsoft.Windows.ApplicationModel.DynamicDependency.Bootstrap.Shutdown();
        }
    }
}
