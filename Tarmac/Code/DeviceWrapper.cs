using System.Collections.ObjectModel;
using System.Linq;
using TalvaTo.App.Detector;
using TalvaTo.Tarmac.ViewModel;

namespace TalvaTo.Tarmac.Code
{
    /// <summary>
    /// A connected controller as the main window shows it.
    /// </summary>
    public class DeviceWrapper : PanelWrapper
    {
        public TalvaToDevice Device { get; }
        public ObservableCollection<DeviceSensorWrapper> Sensors { get; }
        public ObservableCollection<DeviceButtonWrapper> Buttons { get; }
        public string Name => Device.ProductBitDepthName;

        internal DeviceWrapper(TalvaToDevice device, ColorScheme scheme) : base(scheme)
        {
            Device = device;
            // Both collections are filled once, here, from the device's lists, and later changes
            // to those lists are not mirrored.
            Sensors = new ObservableCollection<DeviceSensorWrapper>(device.Sensors.Select(sensor => new DeviceSensorWrapper(this, sensor, scheme)));
            Buttons = new ObservableCollection<DeviceButtonWrapper>(device.Buttons.Select(button => new DeviceButtonWrapper(this, button, scheme)));
            // Every device property change is reported as Name, since Name comes from
            // ProductBitDepthName.
            device.PropertyChanged += (sender, e) => NotifyPropertyChanged(nameof(Name));
        }
    }
}
