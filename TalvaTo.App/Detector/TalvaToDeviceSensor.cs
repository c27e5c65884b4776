/*
 * Holds the bindable state of one sensor on a TalvaToDevice: its reading, display name, value-bar
 * settings and colors, plus values derived from its position in the device's Sensors list. Setters
 * store the value and raise PropertyChanged with the property's name. The derived getters call
 * Device.Sensors.IndexOf(this) on every read, so the sensor must already be in that list. Its
 * position decides which calibration codes and which RuntimeInformationMinMax fields apply, and
 * reordering the list changes the results. The class does not override Equals, so IndexOf matches
 * by reference.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using ItSoftware.Core.Extensions;
using TalvaTo.App.Detector.Enums;

namespace TalvaTo.App.Detector {
    public class TalvaToDeviceSensor : INotifyPropertyChanged {
        #region Properties
        /// <summary>
        /// Returns a fixed code for each list position: index 0 gives 0, 1 gives 2, 2 gives 8 and 3
        /// gives 18. A sensor that is absent from the list throws, and index 4 or higher also
        /// throws. Example: the third sensor (index 2) returns 8 here and 16 from
        /// MaxCalibrationType.
        /// </summary>
        public Byte MinCalibrationType {
            get {
                Int32 sensorIndex = this.Device.Sensors.IndexOf(this);
                if(sensorIndex < 0) throw new Exception("Unknown sensor");
                switch(sensorIndex) {
                    case 0: return 0;
                    case 1: return 2;
                    case 2: return 8;
                    case 3: return 18;
                    default: throw new Exception("Sensor number is not supported.");
                }
            }
        }

        /// <summary>
        /// Paired with MinCalibrationType by the same index: indexes 0 to 3 give 1, 4, 16 and 20.
        /// Any other position throws the same exceptions.
        /// </summary>
        public Byte MaxCalibrationType {
            get {
                Int32 sensorIndex = this.Device.Sensors.IndexOf(this);
                if(sensorIndex < 0) throw new Exception("Unknown sensor");
                switch(sensorIndex) {
                    case 0: return 1;
                    case 1: return 4;
                    case 2: return 16;
                    case 3: return 20;
                    default: throw new Exception("Sensor number is not supported.");
                }
            }
        }

        /// <summary>
        /// Maps indexes 0 to 6 onto MinUsage1 to MinUsage7 of the device's
        /// RuntimeInformationMinMax, so index 3 reads MinUsage4. Unlike the calibration-type
        /// getters, it never throws because of position. A sensor not in the list gets 0, and index
        /// 7 or beyond gets -1. Both come back looking like ordinary values.
        /// </summary>
        public Int32 MinCalibratedValue {
            get {
                Int32 sensorIndex = this.Device.Sensors.IndexOf(this);
                if(sensorIndex < 0) return 0;
                switch(sensorIndex) {
                    case 0: return this.Device.RuntimeInformationMinMax.MinUsage1;
                    case 1: return this.Device.RuntimeInformationMinMax.MinUsage2;
                    case 2: return this.Device.RuntimeInformationMinMax.MinUsage3;
                    case 3: return this.Device.RuntimeInformationMinMax.MinUsage4;
                    case 4: return this.Device.RuntimeInformationMinMax.MinUsage5;
                    case 5: return this.Device.RuntimeInformationMinMax.MinUsage6;
                    case 6: return this.Device.RuntimeInformationMinMax.MinUsage7;
                    default: return -1;
                }
            }
        }

        /// <summary>
        /// Mirrors MinCalibratedValue over MaxUsage1 to MaxUsage7. It likewise returns 0 for an
        /// unlisted sensor and -1 past index 6.
        /// </summary>
        public Int32 MaxCalibratedValue {
            get {
                Int32 sensorIndex = this.Device.Sensors.IndexOf(this);
                if(sensorIndex < 0) return 0;
                switch(sensorIndex) {
                    case 0: return this.Device.RuntimeInformationMinMax.MaxUsage1;
                    case 1: return this.Device.RuntimeInformationMinMax.MaxUsage2;
                    case 2: return this.Device.RuntimeInformationMinMax.MaxUsage3;
                    case 3: return this.Device.RuntimeInformationMinMax.MaxUsage4;
                    case 4: return this.Device.RuntimeInformationMinMax.MaxUsage5;
                    case 5: return this.Device.RuntimeInformationMinMax.MaxUsage6;
                    case 6: return this.Device.RuntimeInformationMinMax.MaxUsage7;
                    default: return -1;
                }
            }
        }

        private ValueBarType valueBarType = ValueBarType.None;
        public ValueBarType ValueBarType {
            get { return this.valueBarType; }
            set {
                this.valueBarType = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ValueBarType"));
            }
        }

        private String name = String.Empty;
        public String Name {
            get { return this.name; }
            set {
                this.name = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Name"));
            }
        }

        private TalvaToDevice device;
        public TalvaToDevice Device {
            get { return this.device; }
            private set { this.device = value; }
        }

        private UInt32 valueBarValue = 0;
        public UInt32 ValueBarValue {
            get { return this.valueBarValue; }
            set {
                this.valueBarValue = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ValueBarValue"));
            }
        }

        /// <summary>
        /// The default is an opaque color built from explicit ARGB components. Like the other
        /// colors, it is stored as its ToString text.
        /// </summary>
        private String valueBarColor = Color.FromArgb(255, 112, 48, 160).ToString();
        public String ValueBarColor {
            get { return this.valueBarColor; }
            set {
                this.valueBarColor = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ValueBarColor"));
            }
        }

        private String valueBarMarkerColor = Colors.Yellow.ToString();
        public String ValueBarMarkerColor {
            get { return this.valueBarMarkerColor; }
            set {
                this.valueBarMarkerColor = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ValueBarMarkerColor"));
            }
        }

        /// <summary>
        /// Holds the sensor's reading and is separate from ValueBarValue. Setting one does not
        /// update the other.
        /// </summary>
        private UInt32 sensorValue;
        public UInt32 SensorValue {
            get { return this.sensorValue; }
            set {
                this.sensorValue = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SensorValue"));
            }
        }

        /// <summary>
        /// The default is transparent, unlike the button's white background, so whatever lies
        /// behind the bar shows through.
        /// </summary>
        private String valueBarBgColor = Colors.Transparent.ToString();
        public String ValueBarBgColor {
            get { return this.valueBarBgColor; }
            set {
                this.valueBarBgColor = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ValueBarBgColor"));
            }
        }

        private String valueBarColorBgColor = Colors.White.ToString();
        public String ValueBarColorBgColor {
            get { return this.valueBarColorBgColor; }
            set {
                this.valueBarColorBgColor = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ValueBarColorBgColor"));
            }
        }

        private String valueBarFgColor = Colors.White.ToString();
        public String ValueBarFgColor {
            get { return this.valueBarFgColor; }
            set {
                this.valueBarFgColor = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ValueBarFgColor"));
            }
        }
        #endregion
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores the device but does not add this sensor to Device.Sensors. Until a caller does,
        /// the calibration-type getters throw and the calibrated-value getters return 0.
        /// </summary>
        public TalvaToDeviceSensor(TalvaToDevice device) {
            this.Device = device;
        }
    }
}
