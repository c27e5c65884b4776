using System;
using System.Collections.Generic;
using System.IO;
using TalvaTo.Tarmac.PlugIns;

namespace TalvaTo.Tests
{
    /// <summary>
    /// The plug-ins' real host is the WinUI app; this one answers from plain fields the tests set.
    /// </summary>
    internal class TestHost : ITarmacHostInterface
    {
        internal class Sensor
        {
            /// <summary>
            /// Pga holds the device's gain code, not the gain itself.
            /// </summary>
            public int Pga;
            public bool Abs, AbsActive, Mute, MuteActive;
        }

        internal class Controller
        {
            public string FirmwareId = string.Empty;
            public List<Sensor> Sensors = new();
        }

        public List<Controller> Controllers = new();
        /// <summary>
        /// Records every SetSensorPGA call in order, so a test can check exactly what was sent.
        /// </summary>
        public List<(int Controller, int Sensor, byte Gain)> PgaWrites = new();

        /// <summary>
        /// Members that read Controllers throw on an index the test never added; the fixed answers
        /// ignore their indexes.
        /// </summary>
        public int GetControllerCount() => Controllers.Count;
        public string GetControllerName(int c) => "Controller " + c;
        public string GetControllerSerial(int c) => "S" + c;
        public string GetControllerFirmwareName(int c) => "fw";
        public int GetControllerType(int c) => 0;
        public TimeSpan GetControllerUpTime(int c) => TimeSpan.Zero;
        public int GetControllerInBitDepth(int c) => 0;
        public int GetControllerOutBitDepth(int c) => 0;
        public int GetSensorCount(int c) => Controllers[c].Sensors.Count;
        public string GetSensorName(int c, int s) => "Sensor " + s;
        public int GetSensorType(int c, int s) => 0;
        public int GetSensorCalibrationMinValue(int c, int s) => 0;
        public int GetSensorCalibrationMaxValue(int c, int s) => 0;
        public int GetSensorCurrentValue(int c, int s) => 0;
        /// <summary>
        /// As the app's host: Pga is the device's gain code, answered as the gain it stands for by
        /// the ADC marker in the firmware id; -1 when unknown.
        /// </summary>
        public int GetSensorPGA(int c, int s)
        {
            int code = Controllers[c].Sensors[s].Pga;
            string id = Controllers[c].FirmwareId;
            // Each marker includes both semicolons and must start after index 0, so ";adc=…" at
            // the very start selects the empty table. For example, hx711 code 1 gives 128 and
            // nau7802 code 2 gives 4.
            int[] gains = id.IndexOf(";adc=ads1256;") > 0 ? new[] { 1, 2, 4, 8, 16, 32, 64, 64 }
                : id.IndexOf(";adc=ads1262;") > 0 ? new[] { 1, 2, 4, 8, 16, 32 }
                : id.IndexOf(";adc=hx711;") > 0 ? new[] { 64, 128 }
                : id.IndexOf(";adc=nau7802;") > 0 ? new[] { 1, 2, 4, 8, 16, 32, 64, 128 }
                : new int[0];
            // Negative or too-large codes give -1, for example hx711 code 2.
            return code >= 0 && code < gains.Length ? gains[code] : -1;
        }
        public int GetSensorRate(int c, int s) => 0;
        public int GetSensorHidRate(int c, int s) => 0;
        public object GetXamlRoot() => new object();
        public bool GetABSState(int c, int s) => Controllers[c].Sensors[s].Abs;
        public bool GetABSActiveState(int c, int s) => Controllers[c].Sensors[s].AbsActive;
        public void SetABSState(int c, int s, bool state) => Controllers[c].Sensors[s].Abs = state;
        public bool GetMuteState(int c, int s) => Controllers[c].Sensors[s].Mute;
        public bool GetMuteActiveState(int c, int s) => Controllers[c].Sensors[s].MuteActive;
        public void SetMuteState(int c, int s, bool state) => Controllers[c].Sensors[s].Mute = state;
        /// <summary>
        /// Colour and font setters ignore their arguments, and each getter returns a new object per
        /// call.
        /// </summary>
        public object GetHeaderBgColor() => new object();
        public object GetHeaderTextColor() => new object();
        public string GetHeaderFontName() => string.Empty;
        public float GetHeaderFontSize() => 0;
        public void SetHeaderBgColor(object bgColor) { }
        public void SetHeaderTextColor(object fgColor) { }
        public void SetHeaderFontName(string fontName) { }
        public void SetHeaderFontSize(float fontSize) { }
        public object GetBodyBgColor() => new object();
        public object GetBodyTextColor() => new object();
        public string GetBodyFontName() => string.Empty;
        public float GetBodyFontSize() => 0;
        public void SetBodyBgColor(object bgColor) { }
        public void SetBodyTextColor(object fgColor) { }
        public void SetBodyFontName(string fontName) { }
        public void SetBodyFontSize(float fontSize) { }
        public object GetExtraTextColor() => new object();
        public string GetExtraFontName() => string.Empty;
        public float GetExtraFontSize() => 0;
        public void SetExtraTextColor(object fgColor) { }
        public void SetExtraFontName(string fontName) { }
        public void SetExtraFontSize(float fontSize) { }
        public object GetStatusTextColor() => new object();
        public string GetStatusFontName() => string.Empty;
        public float GetStatusFontSize() => 0;
        public void SetStatusTextColor(object fgColor) { }
        public void SetStatusFontName(string fontName) { }
        public void SetStatusFontSize(float fontSize) { }
        public object GetValueBarBgColor() => new object();
        public object GetValueBarFgColor() => new object();
        public void SetValueBarBgColor(object bgColor) { }
        public void SetValueBarFgColor(object fgColor) { }
        public void SetFrameColor(object frameColor) { }
        public object GetFrameColor() => new object();
        public void SetSelectedBgColor(object frameColor) { }
        public object GetSelectedBgColor() => new object();
        public void FinishedUpdatingColors() { }
        public string GetFirmwareSoftwareID(int c) => Controllers[c].FirmwareId;
        public void SetSensorPGA(int c, int s, byte gain) => PgaWrites.Add((c, s, gain));
        /// <summary>
        /// Ignores its arguments and reports no device change.
        /// </summary>
        public TarmacDialogResult SetHIDDescriptors(int c, string manufacturer, string model, string serial) => new TarmacDialogResult();
        public bool ResetDevice(int c) => false;
        public string GetManufacturer(int c) => string.Empty;
        public string GetModel(int c) => string.Empty;
        public string GetSerial(int c) => string.Empty;
        /// <summary>
        /// Always false, so no plug-in ever counts as licensed against this host.
        /// </summary>
        public bool ValidateLicense(string licenseKey, string plugInName) => false;

        internal static string NewTempDirectory()
        {
            // The "N" format gives 32 hex digits without hyphens, so each call gets a folder no
            // other test shares.
            string path = Path.Combine(Path.GetTempPath(), "talvato-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }    }
}
