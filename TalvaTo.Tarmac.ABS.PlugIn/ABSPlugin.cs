/*
 * Adds per-sensor ABS and mute toggles to a host's sensor action menu, and ties authorization to a
 * license key file kept in its own folder. The host must call OnTarmacInitialize first, because it
 * sets HostInterface and PlugInPath, and every other method relies on them.
 * GetSensorActionMenuItems builds the menu from the host's current sensor state. The host then
 * passes the clicked menu Id to HandleSensorActionMenuClick, which flips that state on the host.
 * SetLicense stores a new key and re-runs the same check that initialization uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TalvaTo.Tarmac.PlugIns;

namespace TalvaTo.Tarmac.ABS.PlugIn
{
    public partial class ABSPlugin : ITarmacPlugInInterface
    {
        /// <summary>
        /// One list is reused and rebuilt on each menu request, so a list returned earlier changes
        /// when the menu is built again.
        /// </summary>
        internal List<TarmacMenuItem> MenuItems { get; private set; } = new List<TarmacMenuItem>();

        private string Name { get; } = "ABS";

        /// <summary>
        /// The menu IDs come back through HandleSensorActionMenuClick, so each one must stay
        /// distinct.
        /// </summary>
        internal const int ABS_MENU_ID = 1;
        internal const int ABS_MENU_ENABLE_ABS_SENSOR_ID = 2;
        internal const int ABS_MENU_MUTE_SENSOR_ID = 3;

        public ITarmacHostInterface HostInterface { get; private set; }
        public string PlugInPath { get; private set; }

        private bool IsPlugInEnabled { get; set; }
        private bool IsPlugInAuthorized { get; set; }

        public List<TarmacMenuItem> GetSensorActionMenuItems(int controllerIndex, int sensorIndex)
        {
            // Check support state.
            bool autoMuted = HostInterface.GetMuteState(controllerIndex, sensorIndex);
            // The "active" queries decide whether each toggle can be clicked, and the plain state
            // queries decide whether it shows as checked.
            bool autoMuteSupported = HostInterface.GetMuteActiveState(controllerIndex, sensorIndex);
            bool isSignalEnabled = HostInterface.GetABSState(controllerIndex, sensorIndex);
            bool isSignalActive = HostInterface.GetABSActiveState(controllerIndex, sensorIndex);

            MenuItems.Clear();

            MenuItems.Add(new TarmacMenuItem
            {
                Id = ABS_MENU_ID,
                Name = "ABS",
                Icon = "Accept",
                IsSeparator = false,
                SubMenuItems = new List<TarmacMenuItem>
                {
                    new TarmacMenuItem
                    {
                        Enabled = isSignalActive,
                        IsToggle = true,
                        IsChecked = isSignalEnabled,
                        Id = ABS_MENU_ENABLE_ABS_SENSOR_ID,
                        Name = "Enable ABS",
                        Icon = "Cancel",
                        IsSeparator = false,
                        SubMenuItems = new List<TarmacMenuItem>()
                    },
                    new TarmacMenuItem
                    {
                        Enabled = autoMuteSupported,
                        IsToggle = true,
                        IsChecked = autoMuted,
                        Id = ABS_MENU_MUTE_SENSOR_ID,
                        IsSeparator = false,
                        Name = "Mute Sensor",
                        Icon = "Cancel",
                        SubMenuItems = new List<TarmacMenuItem>()
                    }
                }
            });

            return MenuItems;
        }

        public void HandleSensorActionMenuClick(int controllerIndex, int sensorIndex, int menuId)
        {
            // Any other Id, including the parent ABS_MENU_ID, is ignored.
            switch (menuId)
            {
                case ABS_MENU_ENABLE_ABS_SENSOR_ID:
                    // Toggle the current enable state
                    bool isSignalActive = HostInterface.GetABSState(controllerIndex, sensorIndex);
                    // The toggle reads the host's current value instead of the menu's IsChecked,
                    // so a menu built earlier still flips the real state.
                    HostInterface.SetABSState(controllerIndex, sensorIndex, !isSignalActive);
                    break;

                case ABS_MENU_MUTE_SENSOR_ID:
                    // Toggle the current mute state
                    bool isMuted = HostInterface.GetMuteState(controllerIndex, sensorIndex);
                    HostInterface.SetMuteState(controllerIndex, sensorIndex, !isMuted);
                    break;
            }
        }

        bool ValidatePlugInIsAuthorized()
        {
            try
            {
                // For a plugInPath of "C:\P" this reads "C:\P\ABS\license.key".
                string savedLicense = File.ReadAllText(Path.Combine(PlugInPath, "license.key"));
                return HostInterface.ValidateLicense(savedLicense, "ABS");
            }
            catch (Exception)
            {

            }
            // A missing or unreadable file, or any exception thrown by ValidateLicense, leaves the
            // plugin unauthorized.
            return false;
        }

        private void EnsurePlugInDirectory()
        {
            if (!Directory.Exists(PlugInPath))
            {
                Directory.CreateDirectory(PlugInPath);
            }
        }

        /// <summary>
        /// Store the host and path before anything else, since the directory and license steps
        /// below depend on them.
        /// </summary>
        public TarmacPlugInAbility OnTarmacInitialize(ITarmacHostInterface hostInterface, string plugInPath)
        {
            HostInterface = hostInterface;
            // combine the PlugInPath with this plugin's name
            PlugInPath = Path.Combine(plugInPath, Name);

            // The folder must exist so that SetLicense can later write its key file into it.
            EnsurePlugInDirectory();

            IsPlugInAuthorized = ValidatePlugInIsAuthorized();

            // The sensor action menu is the only ability set to true here.
            return new TarmacPlugInAbility
            {
                Name = Name,
                StatusBar = false,
                SensorActionMenu = true,
                ShowSensorExtraTextLines = false,
                ShowControllerExtraTextLines = false,
                ReceiveUpdateCalls = false,
                UIDisplayChanges = false
            };
        }

        public void OnTarmacUninitialize()
        {

        }

        public bool GetIsEnabled()
        {
            // Starts out false until SetIsEnabled or a successful SetLicense sets it.
            return IsPlugInEnabled;
        }

        public void SetIsEnabled(bool status)
        {
            IsPlugInEnabled = status;
        }

        public bool GetIsAuthorized()
        {
            return IsPlugInAuthorized;
        }

        public void SetLicense(string licenseKey)
        {
            // Overwrites any previous key, even if the new one fails validation.
            System.IO.File.WriteAllText(Path.Combine(PlugInPath, "license.key"), licenseKey);

            IsPlugInAuthorized = ValidatePlugInIsAuthorized();

            // A rejected key leaves IsPlugInEnabled as it was, while IsPlugInAuthorized becomes
            // false.
            if (IsPlugInAuthorized)
                IsPlugInEnabled = true;
        }
    }
}
