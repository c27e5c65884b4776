using TalvaTo.App.Detector;
using TalvaTo.App.Extensions;
using TalvaTo.Tarmac.ViewModel;

namespace TalvaTo.Tarmac.Code
{
    /// <summary>
    /// One button of a controller as the main window shows it: its name and a bar that is full
    /// while it is pressed. It is drawn in its controller's body and value-bar colours.
    /// </summary>
    public class DeviceButtonWrapper : PanelWrapper
    {
        public DeviceWrapper DeviceWrapper { get; }
        public TalvaToDeviceButton Button { get; }
        public string Name => Button.Name;
        public double ValueBarValue => Button.ValueBarValue;
        public double ValueBarMaximum => TalvaToExtensions.BAR_MAXIMUM;

        internal DeviceButtonWrapper(DeviceWrapper deviceWrapper, TalvaToDeviceButton button, ColorScheme scheme) : base(scheme)
        {
            DeviceWrapper = deviceWrapper;
            Button = button;
            button.PropertyChanged += (sender, e) => NotifyPropertyChanged(e.PropertyName);
        }
    }
}
