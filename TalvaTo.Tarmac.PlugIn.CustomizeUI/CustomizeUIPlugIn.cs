/*
 * Lets the host's display colours be customised from a settings file, with a license check that
 * gates the plug-in. CustomizeUIPlugIn answers the host's plug-in calls: OnTarmacInitialize must
 * run first, because it stores the host and the plug-in's own folder that every later call uses.
 * It then checks the saved license.key with the host. LoadSettings reads UISettings.xml into a
 * UISettings object and pushes each colour to the host. UISettings reads and writes that XML file,
 * one element per colour with A, R, G and B byte attributes.
 */
using Microsoft.UI.Xaml;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;

namespace TalvaTo.Tarmac.PlugIn.CustomizeUI
{
    using TalvaTo.Tarmac.CustomizeUI.PlugIn;
    using TalvaTo.Tarmac.PlugIns;
    using System;

    /// <summary>
    /// Most host queries get empty answers here, and the ability flags returned by
    /// OnTarmacInitialize turn those features off; only the display-colour feature is switched on.
    /// </summary>
    public class CustomizeUIPlugIn : ITarmacPlugInInterface
    {

        /// <summary>
        /// Set only in OnTarmacInitialize, so LoadSettings and SetLicense depend on that call
        /// having run first.
        /// </summary>
        public ITarmacHostInterface HostInterface { get; private set; }
        /// <summary>
        /// Built from the host's folder plus Name, so a host path "P" gives "P\CustomizeUI" on
        /// Windows; both license.key and UISettings.xml live here.
        /// </summary>
        public string PlugInPath { get; private set; }

        /// <summary>
        /// The plug-in only ever sets this to true, in SetLicense; the host switches it either way
        /// through SetIsEnabled.
        /// </summary>
        private bool IsPlugInEnabled { get; set; }
        /// <summary>
        /// Worked out again on every OnTarmacInitialize and SetLicense, from whatever license.key
        /// holds at that moment.
        /// </summary>
        private bool IsPlugInAuthorized { get; set; }
        /// <summary>
        /// Used both as the folder name and as the ability name; ValidatePlugInIsAuthorized passes
        /// its own literal product string, so renaming this does not change the license check.
        /// </summary>
        private string Name { get; } = "CustomizeUI";

        /// <summary>
        /// Empty on purpose: ShowControllerExtraTextLines is false in OnTarmacInitialize.
        /// </summary>
        public string GetControllerExtraTextLine1(int controllerIndex)
        {
            return string.Empty;
        }

        public string GetControllerExtraTextLine2(int controllerIndex)
        {
            return string.Empty;
        }

        public bool GetIsAuthorized()
        {
            return IsPlugInAuthorized;
        }

        public bool GetIsEnabled()
        {
            return IsPlugInEnabled;
        }

        /// <summary>
        /// A new empty list is made on each call, matching SensorActionMenu being false.
        /// </summary>
        public List<TarmacMenuItem> GetSensorActionMenuItems(int controllerIndex, int sensorIndex)
        {
            return new List<TarmacMenuItem>();
        }

        /// <summary>
        /// The four sensor text lines all return empty, matching ShowSensorExtraTextLines being
        /// false.
        /// </summary>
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

        /// <summary>
        /// StatusBar is false in the returned ability, so there is no status text.
        /// </summary>
        public string GetStatusBarText()
        {
            return string.Empty;
        }

        public void HandlePlugInSettingsMenuClick(int menuId)
        {
        }

        public void HandleSensorActionMenuClick(int controllerIndex, int sensorIndex, int menuId)
        {
        }

        /// <summary>
        /// Validate Plugin is Authorized
        /// This method will read the license.key file on the file system and send it to the Host to validate it.
        /// </summary>
        /// <returns>bool</returns>
        bool ValidatePlugInIsAuthorized()
        {
            // A missing or unreadable file, an unset path or host, or a host that throws all end
            // in the empty catch, so the result is false rather than an exception.
            try
            {
                // The whole file text is passed to the host unchanged, with no trimming.
                string lData1 = File.ReadAllText(Path.Combine(PlugInPath, "license.key"));
                return HostInterface.ValidateLicense(lData1, "CustomizeUI");

            }
            catch (Exception)
            {

            }

            return false;
        }

        /// <summary>
        /// Ensures the plug-ins personal directory is there for saving settings, etc.
        /// </summary>
        void EnsurePlugInDirectory()
        {
            // SetLicense and UISettings.SaveSettings write straight into this folder and do not
            // create it themselves.
            if(!Directory.Exists(PlugInPath))
            {
                Directory.CreateDirectory(PlugInPath);
            }
        }

        /// <summary>
        /// ITarmacHostInterface
        /// </summary>
        /// <param name="hostInterface">ITarmacHostInterface</param>
        /// <param name="plugInPath">string</param>
        /// <returns>TarmacPlugInAbility</returns>
        public TarmacPlugInAbility OnTarmacInitialize(ITarmacHostInterface hostInterface, string plugInPath)
        {
            // Both fields must be set before ValidatePlugInIsAuthorized, which reads them.
            HostInterface = hostInterface;
            PlugInPath = Path.Combine(plugInPath, this.Name);
            // On a first run the folder is newly created and holds no license.key, so the check
            // that follows returns false.
            EnsurePlugInDirectory();

            IsPlugInAuthorized = ValidatePlugInIsAuthorized();

            // UIDisplayChanges is the only flag set to true; ReceiveUpdateCalls is false, which
            // matches UpdatePlugIn doing nothing.
            TarmacPlugInAbility lResult = new() { Name = this.Name };
            lResult.StatusBar = false;
            lResult.SensorActionMenu = false;
            lResult.ShowSensorExtraTextLines = false;
            lResult.ShowControllerExtraTextLines = false;
            lResult.ReceiveUpdateCalls = false;
            lResult.UIDisplayChanges = true;
            return lResult;
        }

        /// <summary>
        /// No files or handles are held open between calls, so there is nothing to release.
        /// </summary>
        public void OnTarmacUninitialize()
        {
        }

        public void SetIsEnabled(bool status)
        {
            // Stored as given: enabled and authorized are separate flags, and this does not check
            // the license.
            IsPlugInEnabled = status;
        }

        public void LoadSettings()
        {
            // UISettings.LoadSettings returns false both when the file is missing and when it
            // fails to parse; in either case no colour is sent and the host keeps its current
            // ones.
            UISettings lUISettings = new();
            if (lUISettings.LoadSettings(PlugInPath))
            {
                HostInterface.SetHeaderBgColor(lUISettings.HeaderBgColor);
                HostInterface.SetHeaderTextColor(lUISettings.HeaderTextColor);
                HostInterface.SetBodyBgColor(lUISettings.BodyBgColor);
                HostInterface.SetBodyTextColor(lUISettings.BodyTextColor);
                HostInterface.SetExtraTextColor(lUISettings.BodyExtraTextColor);
                HostInterface.SetStatusTextColor(lUISettings.BodyStatusTextColor);
                HostInterface.SetValueBarBgColor(lUISettings.ValueBarBgColor);
                HostInterface.SetValueBarFgColor(lUISettings.ValueBarFgColor);
                HostInterface.SetFrameColor(lUISettings.FrameColor);
                HostInterface.SetSelectedBgColor(lUISettings.SelectedBgColor);
                // Called only after all ten setters, and only when a settings file was read.
                HostInterface.FinishedUpdatingColors();
            }
        }


        public TarmacDialogResult ShowSettingsDialog(int controllerIndex, object xamlRoot)
        {
            // The dialog gets this plug-in, the controller index and the plug-in folder.
            CustomizeUIDlg customizeUIDlg = new(this, controllerIndex, PlugInPath);
            // The as cast gives null when the host passes something that is not a XamlRoot.
            customizeUIDlg.XamlRoot = xamlRoot as Microsoft.UI.Xaml.XamlRoot;
            // ShowAsync opens the dialog and returns at once: the host calls this on the UI thread,
            // which cannot wait for the dialog to close. Result is a successful Ok that the dialog
            // never changes, so it is the same now as after the user closes it.
            _ = customizeUIDlg.ShowAsync();
            return customizeUIDlg.Result;
        }

        public void UpdatePlugIn()
        {
        }

        public void SetLicense(string licenseKey)
        {

            // Written before validation because ValidatePlugInIsAuthorized reads the key back from
            // this file; any earlier key is overwritten, and a rejected key still stays on disk. A
            // failed write is not caught here and reaches the caller.
            File.WriteAllText(Path.Combine(PlugInPath, "license.key"), licenseKey);

            IsPlugInAuthorized = ValidatePlugInIsAuthorized();

            // Only a valid key changes the enabled state; a rejected key leaves it as it was,
            // though IsPlugInAuthorized becomes false.
            if (IsPlugInAuthorized)
            {
                // User entered a valid license and we want them to use it so we will just auto enable it...
                IsPlugInEnabled = true;
            }
        }
    }
}


namespace TalvaTo.Tarmac.CustomizeUI.PlugIn
{
    using Microsoft.UI;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Linq;
    using Windows.UI;
    using WUColors = Microsoft.UI.Colors;

    /// <summary>
    /// Holds the ten display colours and moves them to and from UISettings.xml in the folder passed
    /// to each call.
    /// </summary>
    internal class UISettings
    {
        /// <summary>
        /// Static and shared by LoadSettings and SaveSettings, so both always use the same file
        /// name inside the given folder.
        /// </summary>
        internal static string FileName = "UISettings.xml";

        internal bool LoadSettings(string plugInPath)
        {
            try
            {
                string lFilePath = Path.Combine(plugInPath, FileName);

                // With no file, every colour is reset to the same defaults as the property
                // initializers. The false result tells LoadSettings in the plug-in not to push
                // them.
                if (!File.Exists(lFilePath))
                {
                    HeaderBgColor = WUColors.White;
                    HeaderTextColor = WUColors.Black;
                    BodyBgColor = Color.FromArgb(255, 13, 63, 128);
                    BodyTextColor = WUColors.White;
                    BodyExtraTextColor = WUColors.LimeGreen;
                    BodyStatusTextColor = WUColors.Yellow;
                    ValueBarBgColor = WUColors.White;
                    ValueBarFgColor = WUColors.Green;
                    FrameColor = WUColors.Black;
                    SelectedBgColor = Color.FromArgb(127, 34, 34, 34);

                    return false;
                }

                // Expected shape: a UISettings root whose children each hold decimal A, R, G and B
                // attributes, e.g. <FrameColor A="255" R="0" G="0" B="0"/>.
                XDocument lDocument = XDocument.Load(lFilePath);
                XElement lHeader = lDocument.Element("UISettings");

                // A missing element or attribute gives a NullReferenceException, a value above 255
                // an OverflowException and non-digits a FormatException; the catch turns each into
                // false. Colours assigned before the failing line keep their new values.
                HeaderBgColor = Color.FromArgb(Convert.ToByte(lHeader.Element("HeaderBgColor").Attribute("A").Value), Convert.ToByte(lHeader.Element("HeaderBgColor").Attribute("R").Value), Convert.ToByte(lHeader.Element("HeaderBgColor").Attribute("G").Value), Convert.ToByte(lHeader.Element("HeaderBgColor").Attribute("B").Value));
                HeaderTextColor = Color.FromArgb(Convert.ToByte(lHeader.Element("HeaderTextColor").Attribute("A").Value), Convert.ToByte(lHeader.Element("HeaderTextColor").Attribute("R").Value), Convert.ToByte(lHeader.Element("HeaderTextColor").Attribute("G").Value), Convert.ToByte(lHeader.Element("HeaderTextColor").Attribute("B").Value));
                BodyBgColor = Color.FromArgb(Convert.ToByte(lHeader.Element("BodyBgColor").Attribute("A").Value), Convert.ToByte(lHeader.Element("BodyBgColor").Attribute("R").Value), Convert.ToByte(lHeader.Element("BodyBgColor").Attribute("G").Value), Convert.ToByte(lHeader.Element("BodyBgColor").Attribute("B").Value));
                BodyTextColor = Color.FromArgb(Convert.ToByte(lHeader.Element("BodyTextColor").Attribute("A").Value), Convert.ToByte(lHeader.Element("BodyTextColor").Attribute("R").Value), Convert.ToByte(lHeader.Element("BodyTextColor").Attribute("G").Value), Convert.ToByte(lHeader.Element("BodyTextColor").Attribute("B").Value));
                BodyExtraTextColor = Color.FromArgb(Convert.ToByte(lHeader.Element("BodyExtraTextColor").Attribute("A").Value), Convert.ToByte(lHeader.Element("BodyExtraTextColor").Attribute("R").Value), Convert.ToByte(lHeader.Element("BodyExtraTextColor").Attribute("G").Value), Convert.ToByte(lHeader.Element("BodyExtraTextColor").Attribute("B").Value));
                BodyStatusTextColor = Color.FromArgb(Convert.ToByte(lHeader.Element("BodyStatusTextColor").Attribute("A").Value), Convert.ToByte(lHeader.Element("BodyStatusTextColor").Attribute("R").Value), Convert.ToByte(lHeader.Element("BodyStatusTextColor").Attribute("G").Value), Convert.ToByte(lHeader.Element("BodyStatusTextColor").Attribute("B").Value));
                ValueBarBgColor = Color.FromArgb(Convert.ToByte(lHeader.Element("ValueBarBgColor").Attribute("A").Value), Convert.ToByte(lHeader.Element("ValueBarBgColor").Attribute("R").Value), Convert.ToByte(lHeader.Element("ValueBarBgColor").Attribute("G").Value), Convert.ToByte(lHeader.Element("ValueBarBgColor").Attribute("B").Value));
                ValueBarFgColor = Color.FromArgb(Convert.ToByte(lHeader.Element("ValueBarFgColor").Attribute("A").Value), Convert.ToByte(lHeader.Element("ValueBarFgColor").Attribute("R").Value), Convert.ToByte(lHeader.Element("ValueBarFgColor").Attribute("G").Value), Convert.ToByte(lHeader.Element("ValueBarFgColor").Attribute("B").Value));
                FrameColor = Color.FromArgb(Convert.ToByte(lHeader.Element("FrameColor").Attribute("A").Value), Convert.ToByte(lHeader.Element("FrameColor").Attribute("R").Value), Convert.ToByte(lHeader.Element("FrameColor").Attribute("G").Value), Convert.ToByte(lHeader.Element("FrameColor").Attribute("B").Value));
                // Only SelectedBgColor may be absent; a file without it still loads and keeps the
                // colour's current value. The other nine are required.
                if (lHeader.Element("SelectedBgColor") != null)
                {
                    SelectedBgColor = Color.FromArgb(Convert.ToByte(lHeader.Element("SelectedBgColor").Attribute("A").Value), Convert.ToByte(lHeader.Element("SelectedBgColor").Attribute("R").Value), Convert.ToByte(lHeader.Element("SelectedBgColor").Attribute("G").Value), Convert.ToByte(lHeader.Element("SelectedBgColor").Attribute("B").Value));
                }
                return true;

            }
            catch (Exception lException)
            {

            }
            // Reached only through the catch.
            return false;
        }

        internal void SaveSettings(string plugInPath)
        {
            try
            {
                // Save writes an XML declaration with utf-8 encoding and standalone set to yes.
                XDocument lDocument = new XDocument(new XDeclaration("1.0", "utf-8", "yes"));
                XElement lRoot = new XElement("UISettings");
                lDocument.Add(lRoot);

                XElement lHeaderBgColor = new XElement("HeaderBgColor");
                // Each byte is written as a decimal string, which Convert.ToByte in LoadSettings
                // reads back.
                lHeaderBgColor.Add(new XAttribute("A", this.HeaderBgColor.A));
                lHeaderBgColor.Add(new XAttribute("R", this.HeaderBgColor.R));
                lHeaderBgColor.Add(new XAttribute("G", this.HeaderBgColor.G));
                lHeaderBgColor.Add(new XAttribute("B", this.HeaderBgColor.B));
                lRoot.Add(lHeaderBgColor);

                XElement lHeaderTextColor = new XElement("HeaderTextColor");
                lHeaderTextColor.Add(new XAttribute("A", this.HeaderTextColor.A));
                lHeaderTextColor.Add(new XAttribute("R", this.HeaderTextColor.R));
                lHeaderTextColor.Add(new XAttribute("G", this.HeaderTextColor.G));
                lHeaderTextColor.Add(new XAttribute("B", this.HeaderTextColor.B));
                lRoot.Add(lHeaderTextColor);

                XElement lBodyBgColor = new XElement("BodyBgColor");
                lBodyBgColor.Add(new XAttribute("A", this.BodyBgColor.A));
                lBodyBgColor.Add(new XAttribute("R", this.BodyBgColor.R));
                lBodyBgColor.Add(new XAttribute("G", this.BodyBgColor.G));
                lBodyBgColor.Add(new XAttribute("B", this.BodyBgColor.B));
                lRoot.Add(lBodyBgColor);

                XElement lBodyTextColor = new XElement("BodyTextColor");
                lBodyTextColor.Add(new XAttribute("A", this.BodyTextColor.A));
                lBodyTextColor.Add(new XAttribute("R", this.BodyTextColor.R));
                lBodyTextColor.Add(new XAttribute("G", this.BodyTextColor.G));
                lBodyTextColor.Add(new XAttribute("B", this.BodyTextColor.B));
                lRoot.Add(lBodyTextColor);

                XElement lBodyExtraTextColor = new XElement("BodyExtraTextColor");
                lBodyExtraTextColor.Add(new XAttribute("A", this.BodyExtraTextColor.A));
                lBodyExtraTextColor.Add(new XAttribute("R", this.BodyExtraTextColor.R));
                lBodyExtraTextColor.Add(new XAttribute("G", this.BodyExtraTextColor.G));
                lBodyExtraTextColor.Add(new XAttribute("B", this.BodyExtraTextColor.B));
                lRoot.Add(lBodyExtraTextColor);

                XElement lBodyStatusTextColor = new XElement("BodyStatusTextColor");
                lBodyStatusTextColor.Add(new XAttribute("A", this.BodyStatusTextColor.A));
                lBodyStatusTextColor.Add(new XAttribute("R", this.BodyStatusTextColor.R));
                lBodyStatusTextColor.Add(new XAttribute("G", this.BodyStatusTextColor.G));
                lBodyStatusTextColor.Add(new XAttribute("B", this.BodyStatusTextColor.B));
                lRoot.Add(lBodyStatusTextColor);

                XElement lValueBarBgColor = new XElement("ValueBarBgColor");
                lValueBarBgColor.Add(new XAttribute("A", this.ValueBarBgColor.A));
                lValueBarBgColor.Add(new XAttribute("R", this.ValueBarBgColor.R));
                lValueBarBgColor.Add(new XAttribute("G", this.ValueBarBgColor.G));
                lValueBarBgColor.Add(new XAttribute("B", this.ValueBarBgColor.B));
                lRoot.Add(lValueBarBgColor);

                XElement lValueBarFgColor = new XElement("ValueBarFgColor");
                lValueBarFgColor.Add(new XAttribute("A", this.ValueBarFgColor.A));
                lValueBarFgColor.Add(new XAttribute("R", this.ValueBarFgColor.R));
                lValueBarFgColor.Add(new XAttribute("G", this.ValueBarFgColor.G));
                lValueBarFgColor.Add(new XAttribute("B", this.ValueBarFgColor.B));
                lRoot.Add(lValueBarFgColor);

                XElement lFrameColor = new XElement("FrameColor");
                lFrameColor.Add(new XAttribute("A", this.FrameColor.A));
                lFrameColor.Add(new XAttribute("R", this.FrameColor.R));
                lFrameColor.Add(new XAttribute("G", this.FrameColor.G));
                lFrameColor.Add(new XAttribute("B", this.FrameColor.B));
                lRoot.Add(lFrameColor);

                // Always written, even though LoadSettings treats it as optional.
                XElement lSelectedBgColor = new XElement("SelectedBgColor");
                lSelectedBgColor.Add(new XAttribute("A", this.SelectedBgColor.A));
                lSelectedBgColor.Add(new XAttribute("R", this.SelectedBgColor.R));
                lSelectedBgColor.Add(new XAttribute("G", this.SelectedBgColor.G));
                lSelectedBgColor.Add(new XAttribute("B", this.SelectedBgColor.B));
                lRoot.Add(lSelectedBgColor);

                string lFilePath = Path.Combine(plugInPath, FileName);
                // Replaces any existing file; a missing folder or a failed write is swallowed, so
                // the caller cannot tell the save failed.
                lDocument.Save(lFilePath);
            }
            catch (Exception lException)
            {
            }
        }

        /// <summary>
        /// These initializers match the missing-file defaults in LoadSettings, so a new object
        /// saved without loading writes the default colours.
        /// </summary>
        internal Windows.UI.Color HeaderBgColor { get; set; } = WUColors.White;

        internal Windows.UI.Color HeaderTextColor { get; set; } = WUColors.Black;

        internal Windows.UI.Color BodyBgColor { get; set; } = Color.FromArgb(255, 13, 63, 128);

        internal Windows.UI.Color BodyTextColor { get; set; } = WUColors.White;

        internal Windows.UI.Color BodyExtraTextColor { get; set; } = WUColors.LimeGreen;

        internal Windows.UI.Color BodyStatusTextColor { get; set; } = WUColors.Yellow;

        internal Windows.UI.Color ValueBarBgColor { get; set; } = WUColors.White;

        internal Windows.UI.Color ValueBarFgColor { get; set; } = WUColors.Green;

        internal Windows.UI.Color FrameColor { get; set; } = WUColors.Black;

        internal Windows.UI.Color SelectedBgColor { get; set; } = Color.FromArgb(127, 34, 34, 34);
    }
}
