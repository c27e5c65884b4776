/*
 * Holds the bindable state of one button on a TalvaToDevice: a display name, a value-bar type and
 * value, and five value-bar colors kept as strings produced by Color.ToString. Every public setter
 * stores its value and then raises PropertyChanged with the property's name, so data-bound views
 * refresh. There is no equality check, so assigning an unchanged value still raises the event. The
 * owning device is fixed at construction.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using ItSoftware.Core.Extensions;
using TalvaTo.App.Detector.Enums;

namespace TalvaTo.App.Detector {
    public class TalvaToDeviceButton : INotifyPropertyChanged {
        #region Properties
        private ValueBarType valueBarType = ValueBarType.None;
        public ValueBarType ValueBarType {
            get { return this.valueBarType; }
            set {
                this.valueBarType = value;
                // The string passed to PropertyChangedEventArgs must match the property name
                // exactly, or bound views keep showing the old value.
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ValueBarType"));
            }
        }

        private string name = String.Empty;
        public string Name {
            get { return this.name; }
            set {
                this.name = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Name"));
            }
        }

        private TalvaToDevice device;
        /// <summary>
        /// The setter is private and only the constructor uses it, so a button stays tied to one
        /// device for its lifetime. Unlike the other properties, it raises no change event.
        /// </summary>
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
        /// Colors.Blue.ToString() yields hex ARGB text in the form #AARRGGBB. All color properties
        /// here hold such strings, not Color or Brush objects.
        /// </summary>
        private string valueBarColor = Colors.Blue.ToString();
        public string ValueBarColor {
            get { return this.valueBarColor; }
            set {
                this.valueBarColor = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ValueBarColor"));
            }
        }

        private string valueBarMarkerColor = Colors.Black.ToString();
        public string ValueBarMarkerColor {
            get { return this.valueBarMarkerColor; }
            set {
                this.valueBarMarkerColor = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ValueBarMarkerColor"));
            }
        }

        private string valueBarBgColor = Colors.White.ToString();
        public string ValueBarBgColor {
            get { return this.valueBarBgColor; }
            set {
                this.valueBarBgColor = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ValueBarBgColor"));
            }
        }

        /// <summary>
        /// This is separate from ValueBarBgColor, though both start white. Either can change
        /// without affecting the other.
        /// </summary>
        private string valueBarColorBgColor = Colors.White.ToString();
        public string ValueBarColorBgColor {
            get { return this.valueBarColorBgColor; }
            set {
                this.valueBarColorBgColor = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ValueBarColorBgColor"));
            }
        }

        private string valueBarFgColor = Colors.Black.ToString();
        public string ValueBarFgColor {
            get { return this.valueBarFgColor; }
            set {
                this.valueBarFgColor = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ValueBarFgColor"));
            }
        }
        #endregion
        public event PropertyChangedEventHandler PropertyChanged;

        public TalvaToDeviceButton(TalvaToDevice device) {
            this.Device = device;
        }
    }
}
