/*
 * Plugs a HID descriptor editor into the host. OnTarmacInitialize stores the host interface,
 * derives and creates a folder named after the plug-in, and checks the license key stored there.
 * The ability it reports sets every optional host feature to false, and ShowSettingsDialog opens
 * HiddDlg for one controller. SetLicense overwrites the stored key and runs the same check again,
 * enabling the plug-in only when the check passes. Initialization must come first, because
 * HostInterface and PlugInPath stay unset until then.
 */
using Microsoft.UI.Xaml;
using TalvaTo.Tarmac.PlugIns;
using System.Collections.Generic;
using System.IO;
using System;

namespace TalvaTo.Tarmac.PlugIn.HIDD
{
    public class HIDDPlugIn : ITarmacPlugInInterface
    {
        public ITarmacHostInterface HostInterface { get; private set; }
        public string PlugInPath
        {
            get; private set;
        }
        private bool IsPlugInEnabled
        {
            get; set;
        }

        /// <summary>
        /// Defaults to true until initialization replaces it with the result of the license check.
        /// </summary>
        private bool IsPlugInAuthorized
        {
            get; set;
        } = true;

        /// <summary>
        /// Serves both as the folder name under the host's plug-in path and as the name passed to
        /// license validation.
        /// </summary>
        private string Name
        { 
            get; 
        } = "HIDD";

        public string GetControllerExtraTextLine1(int controllerIndex)
        {
            throw new NotImplementedException();
        }

        public string GetControllerExtraTextLine2(int controllerIndex)
        {
            throw new NotImplementedException();
        }

        public bool GetIsAuthorized()
        {
            return IsPlugInAuthorized;
        }

        public bool GetIsEnabled()
        {
            return IsPlugInEnabled;
        }

        public List<TarmacMenuItem> GetSensorActionMenuItems(int controllerIndex, int sensorIndex)
        {
            throw new NotImplementedException();
        }

        public string GetSensorExtraTextLine1(int controllerIndex, int sensorIndex)
        {
            throw new NotImplementedException();
        }

        public string GetSensorExtraTextLine2(int controllerIndex, int sensorIndex)
        {
            throw new NotImplementedException();
        }

        public string GetSensorExtraTextLine3(int controllerIndex, int sensorIndex)
        {
            throw new NotImplementedException();
        }

        public string GetSensorExtraTextLine4(int controllerIndex, int sensorIndex)
        {
            throw new NotImplementedException();
        }

        public string GetStatusBarText()
        {
            throw new NotImplementedException();
        }

        public void HandlePlugInSettingsMenuClick(int menuId)
        {
            throw new NotImplementedException();
        }

        public void HandleSensorActionMenuClick(int controllerIndex, int sensorIndex, int menuId)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// Reads license.key from the plug-in folder and asks the host to validate it against Name.
        /// Any exception, such as a missing file or a null PlugInPath, makes the result false.
        /// </summary>
        private bool ValidatePlugInIsAuthorized()
        {
            try
            {
                var key = System.IO.File.ReadAllText(Path.Combine(PlugInPath, "license.key"));
                if (HostInterface.ValidateLicense(key, Name))
                {
                    return true;
                }

                return false;
            }
            catch (Exception)
            {
            }

            return false;
        }

        private void EnsurePlugInDirectory()
        {
            // Creating the folder here lets SetLicense later write license.key without a
            // missing-directory error; CreateDirectory also creates any missing parent folders.
            if (!System.IO.Directory.Exists(PlugInPath))
            {

                System.IO.Directory.CreateDirectory(PlugInPath);
            }
        }

        public TarmacPlugInAbility OnTarmacInitialize(ITarmacHostInterface hostInterface, string plugInPath)
        {
            HostInterface = hostInterface;
            // For example, a host path of "Plugins" becomes "Plugins\HIDD" on Windows.
            PlugInPath = Path.Combine(plugInPath, this.Name);

            EnsurePlugInDirectory();
            IsPlugInAuthorized = ValidatePlugInIsAuthorized();


            // Every optional feature flag is reported as false.
            return new TarmacPlugInAbility()
            {
                Name = this.Name,
                StatusBar = false,
                SensorActionMenu = false,
                ShowSensorExtraTextLines = false,
                ShowControllerExtraTextLines = false,
                ReceiveUpdateCalls = false,
                UIDisplayChanges = false

            };
        }

        public void OnTarmacUninitialize()
        {
        }

        public void SetIsEnabled(bool status)
        {
            IsPlugInEnabled = status;
        }

        public void UpdatePlugIn()
        {
            throw new NotImplementedException();
        }

        public TarmacDialogResult ShowSettingsDialog(int controllerIndex, object xamlRoot)
        {

            var dlg = new HiddDlg(this, controllerIndex);
            // A root that is not a XamlRoot becomes null through the as cast.
            dlg.XamlRoot = xamlRoot as XamlRoot;
            // ShowAsync opens the dialog and returns at once: the host calls this on the UI thread,
            // which cannot wait for the dialog to close.
            _ = dlg.ShowAsync();


            // Nop with Success true: Set has not run the host update yet.
            return dlg.Result;
        }

        public void LoadSettings()
        {
            throw new NotImplementedException();
        }

        public void SetLicense(string licenseKey)
        {
            // Overwrites any previous key, and the file stays written even if the validation that
            // follows fails.
            File.WriteAllText(Path.Combine(PlugInPath, "license.key"), licenseKey);
            IsPlugInAuthorized = ValidatePlugInIsAuthorized();
            // An invalid key leaves IsPlugInEnabled unchanged instead of turning it off.
            if (IsPlugInAuthorized)
            {
                IsPlugInEnabled = true;
            }
        }


    }
}
