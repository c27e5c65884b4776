using TalvaTo.App.Detector;
using TalvaTo.App.Extensions;
using TalvaTo.App.HID;
using TalvaTo.Tarmac.ViewModel;

namespace TalvaTo.Tarmac.Code
{
    /// <summary>
    /// One sensor of a controller as the main window shows it. ABS, mute and the gain are read
    /// from the device's last reports; ABS and mute are written to the device.
    /// </summary>
    public class DeviceSensorWrapper : PanelWrapper
    {
        /// <summary>
        /// Sensors get two more lines than PanelWrapper has, making four, the same as the four
        /// sensor text lines a plug-in supplies.
        /// </summary>
        private string extraString3 = string.Empty;
        private string extraString4 = string.Empty;

        public DeviceWrapper DeviceWrapper { get; }
        public TalvaToDeviceSensor Sensor { get; }
        public string Name => Sensor.Name;
        public double ValueBarValue => Sensor.ValueBarValue;
        public double ValueBarMaximum => TalvaToExtensions.BAR_MAXIMUM;

        public string ExtraString3 { get => extraString3; set => Set(ref extraString3, value, nameof(ExtraString3)); }
        public string ExtraString4 { get => extraString4; set => Set(ref extraString4, value, nameof(ExtraString4)); }

        internal DeviceSensorWrapper(DeviceWrapper deviceWrapper, TalvaToDeviceSensor sensor, ColorScheme scheme) : base(scheme)
        {
            DeviceWrapper = deviceWrapper;
            Sensor = sensor;
            sensor.PropertyChanged += (sender, e) => NotifyPropertyChanged(e.PropertyName);
        }

        private TalvaToDevice Device => DeviceWrapper.Device;
        /// <summary>
        /// The sensor's position in Device.Sensors picks its bit: the fourth sensor (index 3) is 8.
        /// The masks are bytes, so only the first eight sensors have a bit.
        /// </summary>
        private int Bit => 1 << Device.Sensors.IndexOf(Sensor);

        /// <summary>
        /// The active states are read-only because they come from the report's active masks and
        /// have no setter.
        /// </summary>
        public bool IsAbsEnabledActive => (Device.RuntimeInformationAbsReport.AbsActive & Bit) != 0;
        public bool IsMuteActive => (Device.RuntimeInformationAbsReport.MuteActive & Bit) != 0;

        public bool IsAbsEnabled
        {
            get => (Device.RuntimeInformationAbsReport.AbsEnabled & Bit) != 0;
            // Both masks go out in one report, so changing ABS also resends the current mute mask,
            // and the reverse.
            set => WriteAbs(Flip(Device.RuntimeInformationAbsReport.AbsEnabled, value), Device.RuntimeInformationAbsReport.Muted);
        }

        public bool IsMuted
        {
            get => (Device.RuntimeInformationAbsReport.Muted & Bit) != 0;
            set => WriteAbs(Device.RuntimeInformationAbsReport.AbsEnabled, Flip(Device.RuntimeInformationAbsReport.Muted, value));
        }

        /// <summary>
        /// For example, with mask 0b0101 and Bit 0b0010, on gives 0b0111; with Bit 0b0100, off
        /// gives 0b0001.
        /// </summary>
        private byte Flip(byte mask, bool on) => (byte)(on ? mask | Bit : mask & ~Bit);

        private void WriteAbs(byte absEnabled, byte muted)
        {
            TalvaToHID.SendHidAbsReport(Device.DevicePath, absEnabled, muted);
            // The reports are read again after sending, so the getters show the device's state
            // rather than the values just sent.
            Device.UpdateHIDReports();
        }

        /// <summary>
        /// The gain code the device reports for this sensor; -1 for a sensor past the seventh.
        /// </summary>
        public int GetPgaIndex()
        {
            var report = Device.RuntimeInformationSampleUsage;
            switch (Device.Sensors.IndexOf(Sensor))
            {
                case 0: return report.Gain1;
                case 1: return report.Gain2;
                case 2: return report.Gain3;
                case 3: return report.Gain4;
                case 4: return report.Gain5;
                case 5: return report.Gain6;
                case 6: return report.Gain7;
                default: return -1;
            }
        }
    }
}
