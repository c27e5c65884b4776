/*
 * Declares the calls a plug-in can make on its host: reading controllers and their sensors,
 * toggling per-sensor states, getting and setting display colors and fonts, changing device
 * descriptors and checking a license. Controllers are addressed by controllerIndex and sensors by
 * a controllerIndex plus sensorIndex pair, with GetControllerCount and GetSensorCount reporting
 * how many of each there are. The menu item and ability classes beside it are plain data exchanged
 * with the plug-in side.
 */
using System;
using System.Collections.Generic;

namespace TalvaTo.Tarmac.PlugIns
{
    public enum TarmacDialogResultType
    {
        /// <summary>
        /// Every member has an explicit value, so the numbers stay fixed if members are reordered;
        /// TarmacDialogResult carries one of these as its ResultType.
        /// </summary>
        Information = 0,
        Warning = 1,
        Error = 2,
        Other = 3,
        Debug = 4,
        Nop = 5,
        Ok = 6
    }

    /// <summary>
    /// A menu entry that nests through SubMenuItems to form a tree; required forces Name and
    /// SubMenuItems to be set in every object initializer, and because the list is non-nullable a
    /// leaf entry is given an empty list.
    /// </summary>
    public class TarmacMenuItem
    {
        public required string Name { get; set; }
        public string? Icon { get; set; }
        public bool IsToggle { get; set; }
        public bool IsRadio { get; set; }
        public bool IsChecked { get; set; }
        public int Id { get; set; }
        public bool Enabled { get; set; }
        public bool IsSeparator { get; set; }
        public required List<TarmacMenuItem> SubMenuItems { get; set; }
        /// <summary>
        /// These default to 0 when left unset, so an item built without them refers to index 0.
        /// </summary>
        public int ControllerIndex { get; set; }
        public int SensorIndex { get; set; }
    }

    /// <summary>
    /// Returned from OnTarmacInitialize; only Name is required, and each flag not set in the
    /// initializer stays false.
    /// </summary>
    public class TarmacPlugInAbility
    {
        public required string Name { get; set; }
        public bool StatusBar { get; set; }
        public bool SensorActionMenu { get; set; }
        public bool ShowSensorExtraTextLines { get; set; }
        public bool ShowControllerExtraTextLines { get; set; }
        public bool ReceiveUpdateCalls { get; set; }
        public bool UIDisplayChanges { get; set; }
    }

    public interface ITarmacHostInterface
    {
        int GetControllerCount();
        string GetControllerName(int controllerIndex);
        string GetControllerSerial(int controllerIndex);
        string GetControllerFirmwareName(int controllerIndex);
        int GetControllerType(int controllerIndex);
        TimeSpan GetControllerUpTime(int controllerIndex);
        int GetControllerInBitDepth(int controllerIndex);
        int GetControllerOutBitDepth(int controllerIndex);
        int GetSensorCount(int controllerIndex);
        string GetSensorName(int controllerIndex, int sensorIndex);
        int GetSensorType(int controllerIndex, int sensorIndex);
        int GetSensorCalibrationMinValue(int controllerIndex, int sensorIndex);
        int GetSensorCalibrationMaxValue(int controllerIndex, int sensorIndex);
        int GetSensorCurrentValue(int controllerIndex, int sensorIndex);
        int GetSensorPGA(int controllerIndex, int sensorIndex);
        int GetSensorRate(int controllerIndex, int sensorIndex);
        int GetSensorHidRate(int controllerIndex, int sensorIndex);
        /// <summary>
        /// Returned as object, so the caller must cast it to the host's real type;
        /// ShowSettingsDialog takes the same untyped value as xamlRoot.
        /// </summary>
        object GetXamlRoot();
        bool GetABSState(int controllerIndex, int sensorIndex);
        bool GetABSActiveState(int controllerIndex, int sensorIndex);
        void SetABSState(int controllerIndex, int sensorIndex, bool state);
        bool GetMuteState(int controllerIndex, int sensorIndex);
        bool GetMuteActiveState(int controllerIndex, int sensorIndex);
        void SetMuteState(int controllerIndex, int sensorIndex, bool state);

        /// <summary>
        /// Colors pass as object both ways, so callers cast what the getters return and the setters
        /// get no compile-time type checking.
        /// </summary>
        object GetHeaderBgColor();
        object GetHeaderTextColor();
        string GetHeaderFontName();
        float GetHeaderFontSize();
        void SetHeaderBgColor(object bgColor);
        void SetHeaderTextColor(object fgColor);
        void SetHeaderFontName(string fontName);
        void SetHeaderFontSize(float fontSize);

        object GetBodyBgColor();
        object GetBodyTextColor();
        string GetBodyFontName();
        float GetBodyFontSize();
        void SetBodyBgColor(object bgColor);
        void SetBodyTextColor(object fgColor);
        void SetBodyFontName(string fontName);
        void SetBodyFontSize(float fontSize);

        object GetExtraTextColor();
        string GetExtraFontName();
        float GetExtraFontSize();
        void SetExtraTextColor(object fgColor);
        void SetExtraFontName(string fontName);
        void SetExtraFontSize(float fontSize);

        object GetStatusTextColor();
        string GetStatusFontName();
        float GetStatusFontSize();
        void SetStatusTextColor(object fgColor);
        void SetStatusFontName(string fontName);
        void SetStatusFontSize(float fontSize);

        object GetValueBarBgColor();
        object GetValueBarFgColor();
        void SetValueBarBgColor(object bgColor);
        void SetValueBarFgColor(object fgColor);

        void SetFrameColor(object frameColor);
        object GetFrameColor();

        void SetSelectedBgColor(object frameColor);
        object GetSelectedBgColor();

        void FinishedUpdatingColors();

        string GetFirmwareSoftwareID(int controllerIndex);
        /// <summary>
        /// Gain is a byte while GetSensorPGA returns int, so only 0 to 255 can be written; a
        /// read-back value of 300 would need an explicit cast to fit.
        /// </summary>
        void SetSensorPGA(int controllerIndex, int sensorIndex, byte gain);
        /// <summary>
        /// Unlike the other setters, this reports its outcome as a TarmacDialogResult with Success,
        /// ResultType and an optional Message.
        /// </summary>
        TarmacDialogResult SetHIDDescriptors(int controllerIndex, string manufacturer, string model, string serial);
        bool ResetDevice(int controllerIndex);
        string GetManufacturer(int controllerIndex);
        string GetModel(int controllerIndex);
        string GetSerial(int controllerIndex);

        /// <summary>
        /// Takes both a key and a plug-in name and answers only with a bool, giving no reason on
        /// failure.
        /// </summary>
        bool ValidateLicense(string licenseKey, string plugInName);
    }
}
