/*
 * Adds a gain submenu to each sensor's action menu in a host application. On initialize it stores
 * the host interface, creates a per-plugin folder under the given path, and asks the host to check
 * the license file there. When the host asks for a sensor's menu, the class reads the controller's
 * firmware ID to choose the gains that converter offers. It then builds radio items, checked
 * against the host's current gain. A click hands the item's Id back to the host as the new gain
 * code, and SetLicense rewrites the key file and checks it again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TalvaTo.Tarmac.PlugIns;

namespace TalvaTo.Tarmac.PGA.PlugIn
{
    /// <summary>
    /// OnTarmacInitialize must run before the menu and license members, because HostInterface and
    /// PlugInPath stay null until then and those members use them without null checks.
    /// </summary>
    public class PGAPlugIn : ITarmacPlugInInterface
    {
        /// <summary>
        /// Assigned only in OnTarmacInitialize.
        /// </summary>
        public ITarmacHostInterface? HostInterface { get; private set; }

        /// <summary>
        /// The host's path plus Name: a host path of "plugins" gives "plugins/PGA", using the
        /// platform separator from Path.Combine. The license.key file lives here.
        /// </summary>
        public string? PlugInPath { get; private set; }

        /// <summary>
        /// Set by SetIsEnabled, or to true by a SetLicense that validates.
        /// </summary>
        private bool IsPlugInEnabled { get; set; } = false;
        /// <summary>
        /// Recomputed from the license file in OnTarmacInitialize and in SetLicense, and read only
        /// through GetIsAuthorized.
        /// </summary>
        private bool IsPlugInAuthorized { get; set; } = false;

        /// <summary>
        /// One list is reused across calls and returned directly. A list the host kept from an
        /// earlier call is emptied and refilled on the next call.
        /// </summary>
        internal List<TarmacMenuItem> MenuItems
        {
            get; private set;
        } = new List<TarmacMenuItem>();


        /// <summary>
        /// Id of the top-level "PGA" item. The gain items inside it use their own Ids counting from
        /// 0.
        /// </summary>
        internal const int PGA_MENU_ID = 1;
        /// <summary>
        /// Serves as both the folder name and the ability name. The license check passes its own
        /// literal "PGA".
        /// </summary>
        private string Name { get; } = "PGA";

        public bool GetIsAuthorized()
        {
            return IsPlugInAuthorized;
        }

        public bool GetIsEnabled()
        {
            return IsPlugInEnabled;
        }

        /// <summary>
        /// Returns at most one top-level item. The list is empty when the firmware ID has none of
        /// the four markers.
        /// </summary>
        public List<TarmacMenuItem> GetSensorActionMenuItems(int controllerIndex, int sensorIndex)
        {
#pragma warning disable CS8602 // Dereference of a possibly null reference.
            // The host's current gain for this sensor, used only to mark which radio item is
            // checked.
            int sensorPGA = HostInterface.GetSensorPGA(controllerIndex, sensorIndex);
#pragma warning restore CS8602 // Dereference of a possibly null reference.

            // Cleared first so a menu built for an earlier sensor never carries into this one.
            MenuItems.Clear();

#pragma warning disable CS8602 // Dereference of a possibly null reference.
            // A null ID would make the IndexOf calls below throw NullReferenceException.
            string firmwareSoftwareID = HostInterface.GetFirmwareSoftwareID(controllerIndex);
#pragma warning restore CS8602 // Dereference of a possibly null reference.
            // The marker is searched with its surrounding semicolons, and a match must start after
            // index 0, so an ID that begins with the marker gets no menu; the first matching
            // branch wins. In every branch the item Id is the gain code passed back to the host on
            // click, and IsChecked compares the gain the host reports with the item's label.
            if (firmwareSoftwareID.IndexOf(";adc=ads1256;") > 0)
            {
                // Seven gains that double from 1 to 64, and each Id equals log2 of its gain: "8"
                // has Id 3. If the host reports a gain missing from the list, such as 128, no item
                // is checked.
                MenuItems.Add(new TarmacMenuItem() {Id = PGA_MENU_ID, Name = "PGA", IsSeparator = false, SubMenuItems = new List<TarmacMenuItem>()
                {
                    new TarmacMenuItem(){Enabled = true, IsRadio = true, IsChecked = (sensorPGA == 1), Id = 0, Name = "1", IsSeparator = false, ControllerIndex = controllerIndex, SensorIndex = sensorIndex , SubMenuItems = new List<TarmacMenuItem>() },
                    new TarmacMenuItem(){Enabled = true, IsRadio = true, IsChecked = (sensorPGA == 2), Id = 1, Name = "2", IsSeparator = false, ControllerIndex = controllerIndex, SensorIndex = sensorIndex , SubMenuItems = new List<TarmacMenuItem>() },
                    new TarmacMenuItem(){Enabled = true, IsRadio = true, IsChecked = (sensorPGA == 4), Id = 2, Name = "4", IsSeparator = false, ControllerIndex = controllerIndex, SensorIndex = sensorIndex , SubMenuItems = new List<TarmacMenuItem>() },
                    new TarmacMenuItem(){Enabled = true, IsRadio = true, IsChecked = (sensorPGA == 8), Id = 3, Name = "8", IsSeparator = false, ControllerIndex = controllerIndex, SensorIndex = sensorIndex , SubMenuItems = new List<TarmacMenuItem>() },
                    new TarmacMenuItem(){Enabled = true, IsRadio = true, IsChecked = (sensorPGA == 16), Id = 4, Name = "16", IsSeparator = false, ControllerIndex = controllerIndex, SensorIndex = sensorIndex , SubMenuItems = new List<TarmacMenuItem>() },
                    new TarmacMenuItem(){Enabled = true, IsRadio = true, IsChecked = (sensorPGA == 32), Id = 5, Name = "32", IsSeparator = false, ControllerIndex = controllerIndex, SensorIndex = sensorIndex , SubMenuItems = new List<TarmacMenuItem>() },
                    new TarmacMenuItem(){Enabled = true, IsRadio = true, IsChecked = (sensorPGA == 64), Id = 6, Name = "64", IsSeparator = false, ControllerIndex = controllerIndex, SensorIndex = sensorIndex , SubMenuItems = new List<TarmacMenuItem>() },
                }
                });
            }
            else if (firmwareSoftwareID.IndexOf(";adc=ads1262;") > 0)
            {
                // The same list as the first branch minus 64, so six items with Ids 0 to 5.
                MenuItems.Add(new TarmacMenuItem() {Id = PGA_MENU_ID, Name = "PGA", IsSeparator = false, SubMenuItems = new List<TarmacMenuItem>()
                {
                    new TarmacMenuItem(){Enabled = true, IsRadio = true, IsChecked = (sensorPGA == 1), Id = 0, Name = "1", IsSeparator = false, ControllerIndex = controllerIndex, SensorIndex = sensorIndex , SubMenuItems = new List<TarmacMenuItem>() },
                    new TarmacMenuItem(){Enabled = true, IsRadio = true, IsChecked = (sensorPGA == 2), Id = 1, Name = "2", IsSeparator = false, ControllerIndex = controllerIndex, SensorIndex = sensorIndex , SubMenuItems = new List<TarmacMenuItem>() },
                    new TarmacMenuItem(){Enabled = true, IsRadio = true, IsChecked = (sensorPGA == 4), Id = 2, Name = "4", IsSeparator = false, ControllerIndex = controllerIndex, SensorIndex = sensorIndex , SubMenuItems = new List<TarmacMenuItem>() },
                    new TarmacMenuItem(){Enabled = true, IsRadio = true, IsChecked = (sensorPGA == 8), Id = 3, Name = "8", IsSeparator = false, ControllerIndex = controllerIndex, SensorIndex = sensorIndex , SubMenuItems = new List<TarmacMenuItem>() },
                    new TarmacMenuItem(){Enabled = true, IsRadio = true, IsChecked = (sensorPGA == 16), Id = 4, Name = "16", IsSeparator = false, ControllerIndex = controllerIndex, SensorIndex = sensorIndex , SubMenuItems = new List<TarmacMenuItem>() },
                    new TarmacMenuItem(){Enabled = true, IsRadio = true, IsChecked = (sensorPGA == 32), Id = 5, Name = "32", IsSeparator = false, ControllerIndex = controllerIndex, SensorIndex = sensorIndex , SubMenuItems = new List<TarmacMenuItem>() },
                }
                });
            }
            else if (firmwareSoftwareID.IndexOf(";adc=hx711;") > 0)
            {
                // Ids start again at 0, so here Id 0 means 64 and Id 1 means 128. The same code
                // stands for a different gain on this converter than in the other branches.
                MenuItems.Add(new TarmacMenuItem() {Id = PGA_MENU_ID, Name = "PGA", IsSeparator = false, SubMenuItems = new List<TarmacMenuItem>()
                {
                    new TarmacMenuItem(){Enabled = true, IsRadio = true, IsChecked = (sensorPGA == 64), Id = 0, Name = "64", IsSeparator = false, ControllerIndex = controllerIndex, SensorIndex = sensorIndex , SubMenuItems = new List<TarmacMenuItem>() },
                    new TarmacMenuItem(){Enabled = true, IsRadio = true, IsChecked = (sensorPGA == 128), Id = 1, Name = "128", IsSeparator = false, ControllerIndex = controllerIndex, SensorIndex = sensorIndex , SubMenuItems = new List<TarmacMenuItem>() },
                }
            });
            }
            else if (firmwareSoftwareID.IndexOf(";adc=nau7802;") > 0)
            {
                // Eight gains from 1 to 128, with Ids 0 to 7 still equal to log2 of the gain:
                // "128" has Id 7.
                MenuItems.Add(new TarmacMenuItem() {Id = PGA_MENU_ID, Name = "PGA", IsSeparator = false, SubMenuItems = new List<TarmacMenuItem>()
                {
                    new TarmacMenuItem(){Enabled = true, IsRadio = true, IsChecked = (sensorPGA == 1), Id = 0, Name = "1", IsSeparator = false, ControllerIndex = controllerIndex, SensorIndex = sensorIndex , SubMenuItems = new List<TarmacMenuItem>() },
                    new TarmacMenuItem(){Enabled = true, IsRadio = true, IsChecked = (sensorPGA == 2), Id = 1, Name = "2", IsSeparator = false, ControllerIndex = controllerIndex, SensorIndex = sensorIndex , SubMenuItems = new List<TarmacMenuItem>() },
                    new TarmacMenuItem(){Enabled = true, IsRadio = true, IsChecked = (sensorPGA == 4), Id = 2, Name = "4", IsSeparator = false, ControllerIndex = controllerIndex, SensorIndex = sensorIndex , SubMenuItems = new List<TarmacMenuItem>() },
                    new TarmacMenuItem(){Enabled = true, IsRadio = true, IsChecked = (sensorPGA == 8), Id = 3, Name = "8", IsSeparator = false, ControllerIndex = controllerIndex, SensorIndex = sensorIndex , SubMenuItems = new List<TarmacMenuItem>() },
                    new TarmacMenuItem(){Enabled = true, IsRadio = true, IsChecked = (sensorPGA == 16), Id = 4, Name = "16", IsSeparator = false, ControllerIndex = controllerIndex, SensorIndex = sensorIndex , SubMenuItems = new List<TarmacMenuItem>() },
                    new TarmacMenuItem(){Enabled = true, IsRadio = true, IsChecked = (sensorPGA == 32), Id = 5, Name = "32", IsSeparator = false, ControllerIndex = controllerIndex, SensorIndex = sensorIndex , SubMenuItems = new List<TarmacMenuItem>() },
                    new TarmacMenuItem(){Enabled = true, IsRadio = true, IsChecked = (sensorPGA == 64), Id = 6, Name = "64", IsSeparator = false, ControllerIndex = controllerIndex, SensorIndex = sensorIndex , SubMenuItems = new List<TarmacMenuItem>() },
                    new TarmacMenuItem(){Enabled = true, IsRadio = true, IsChecked = (sensorPGA == 128), Id = 7, Name = "128", IsSeparator = false, ControllerIndex = controllerIndex, SensorIndex = sensorIndex , SubMenuItems = new List<TarmacMenuItem>() },
                }
            });
            }


            // Returns the shared list built above.
            return MenuItems;
        }

        /// <summary>
        /// The menuId is the code chosen in GetSensorActionMenuItems: picking "16" under the first
        /// branch sends 4. Convert.ToByte throws OverflowException outside 0 to 255, and the Ids
        /// built here stay within 0 to 7.
        /// </summary>
        public void HandleSensorActionMenuClick(int controllerIndex, int sensorIndex, int menuId)
        {
            HostInterface.SetSensorPGA(controllerIndex, sensorIndex, Convert.ToByte(menuId));
        }

        /// <summary>
        /// Reads the key from license.key in PlugInPath and asks the host to validate it for "PGA".
        /// Any exception returns false, so the plugin counts as unauthorized instead of failing.
        /// That covers a missing file, a null PlugInPath or the host throwing.
        /// </summary>
        private bool ValidatePlugInIsAuthorized()
        {
            try
            {
                string license = System.IO.File.ReadAllText(Path.Combine(PlugInPath, "license.key"));
#pragma warning disable CS8602 // Dereference of a possibly null reference.
                return HostInterface.ValidateLicense(license, "PGA");
#pragma warning restore CS8602 // Dereference of a possibly null reference.


            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Both calls need PlugInPath to be set already. The null-forgiving operators only silence
        /// compiler warnings.
        /// </summary>
        private void EnsurePlugInDirectory()
        {
            if (!Directory.Exists(PlugInPath!))
            {
                Directory.CreateDirectory(PlugInPath!);
            }
        }

        /// <summary>
        /// The order matters: HostInterface and PlugInPath are assigned first because the directory
        /// step and the license check both read them.
        /// </summary>
        public TarmacPlugInAbility OnTarmacInitialize(ITarmacHostInterface hostInterface, string plugInPath)
        {
            HostInterface = hostInterface;
            PlugInPath = Path.Combine(plugInPath, Name);
            // Runs before the license check so the folder exists for SetLicense to write into
            // later.
            EnsurePlugInDirectory();
            IsPlugInAuthorized = ValidatePlugInIsAuthorized();

            // Only SensorActionMenu is true, which matches the members below that do nothing or
            // return empty values.
            return new TarmacPlugInAbility()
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

        /// <summary>
        /// Holds no open files or handles, since ReadAllText and WriteAllText open and close the
        /// file within each call.
        /// </summary>
        public void OnTarmacUninitialize()
        {
        }

        public void UpdatePlugIn()
        {
        }

        public void HandlePlugInSettingsMenuClick(int menuId)
        {
        }

        /// <summary>
        /// The StatusBar and extra-text ability flags are false, so these getters all return empty
        /// strings.
        /// </summary>
        public string GetStatusBarText()
        {
            return string.Empty;
        }

        public string GetSensorExtraTextLine1(int controllerIndex, int sensorIndex)
        {
            return string.Empty;
        }

        public string GetSensorExtraTextLine2(int controllerIndex, int sensorIndex)
        {
            return string.Empty;
        }

        public string GetSensorExtraTextLine3(int controllerIndex, int sensorIndex)
        {
            return string.Empty;
        }

        public string GetSensorExtraTextLine4(int controllerIndex, int sensorIndex)
        {
            return string.Empty;
        }

        public string GetControllerExtraTextLine1(int controllerIndex)
        {
            return string.Empty;
        }

        public string GetControllerExtraTextLine2(int controllerIndex)
        {
            return string.Empty;
        }

        /// <summary>
        /// Reports success with a Nop result and shows nothing. Neither argument is used.
        /// </summary>
        public TarmacDialogResult ShowSettingsDialog(int controllerIndex, object xamlRoot)
        {
            return new TarmacDialogResult() { Success = true, ResultType = TarmacDialogResultType.Nop, Message = string.Empty };
        }

        public void LoadSettings()
        {
        }

        /// <summary>
        /// Sets the flag whatever the authorization state is.
        /// </summary>
        public void SetIsEnabled(bool status)
        {
            IsPlugInEnabled = status;
        }

        /// <summary>
        /// Overwrites any earlier key, then revalidates by reading the file back from disk. A
        /// failed check leaves IsPlugInEnabled unchanged rather than clearing it. Write errors are
        /// not caught here and reach the caller.
        /// </summary>
        public void SetLicense(String licenseKey)
        {
            System.IO.File.WriteAllText(Path.Combine(PlugInPath, "license.key"), licenseKey); // Save your License Key to the file now
            IsPlugInAuthorized = ValidatePlugInIsAuthorized();
            if(IsPlugInAuthorized)
            {
                IsPlugInEnabled = true;
            }

        }
    }
}
