using System.ComponentModel;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using TalvaTo.Tarmac.ViewModel;
using Windows.UI;

namespace TalvaTo.Tarmac.Code
{
    /// <summary>
    /// What a device panel and a sensor panel share: the colours they are drawn with, the extra
    /// text lines the plug-ins fill, and change notifications raised on the UI thread.
    /// </summary>
    public class PanelWrapper : INotifyPropertyChanged
    {
        private readonly DispatcherQueue dispatcher = DispatcherQueue.GetForCurrentThread();
        private string extraString1 = string.Empty;
        private string extraString2 = string.Empty;
        private Visibility extraStringVisibility = Visibility.Collapsed;

        public event PropertyChangedEventHandler PropertyChanged;

        internal PanelWrapper(ColorScheme scheme)
        {
            HeaderBgColor = scheme.HeaderBgColor;
            HeaderTextColor = scheme.HeaderTextColor;
            FrameColor = scheme.FrameColor;
            BodyBgColor = scheme.BodyBgColor;
            BodyTextColor = scheme.BodyTextColor;
            BodyExtraTextColor = scheme.BodyExtraTextColor;
            BodyStatusTextColor = scheme.BodyStatusTextColor;
            ValueBarBgColor = scheme.ValueBarBgColor;
            ValueBarFgColor = scheme.ValueBarFgColor;
        }

        // The host sets the colours in a batch and then raises their notifications itself.
        public Color HeaderBgColor { get; set; }
        public Color HeaderTextColor { get; set; }
        public Color FrameColor { get; set; }
        public Color HeaderFrameColor => FrameColor;
        public Color BodyBgColor { get; set; }
        public Color BodyTextColor { get; set; }
        public Color BodyExtraTextColor { get; set; }
        public Color BodyStatusTextColor { get; set; }
        public Color ValueBarBgColor { get; set; }
        public Color ValueBarFgColor { get; set; }

        public string ExtraString1 { get => extraString1; set => Set(ref extraString1, value, nameof(ExtraString1)); }
        public string ExtraString2 { get => extraString2; set => Set(ref extraString2, value, nameof(ExtraString2)); }
        public Visibility ExtraStringVisibility { get => extraStringVisibility; set => Set(ref extraStringVisibility, value, nameof(ExtraStringVisibility)); }

        protected void Set<T>(ref T field, T value, string propertyName)
        {
            field = value;
            NotifyPropertyChanged(propertyName);
        }

        /// <summary>
        /// Safe from any thread: the device's poll thread reports values from its own.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            if (dispatcher == null || dispatcher.HasThreadAccess)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            else
                dispatcher.TryEnqueue(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)));
        }
    }
}
