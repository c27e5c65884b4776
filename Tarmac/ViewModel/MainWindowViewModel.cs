using System.Collections.ObjectModel;
using Microsoft.UI;
using TalvaTo.Tarmac.Code;
using Windows.UI;

namespace TalvaTo.Tarmac.ViewModel
{
    /// <summary>
    /// The colours and fonts every device and sensor panel is drawn with; plug-ins read and
    /// change them through the host.
    /// </summary>
    internal class ColorScheme
    {
        internal Color HeaderBgColor { get; set; } = Colors.White;
        internal Color HeaderTextColor { get; set; } = Colors.Black;
        /// <summary>
        /// Alpha 255 makes the panel body fully opaque.
        /// </summary>
        internal Color BodyBgColor { get; set; } = Color.FromArgb(255, 13, 63, 128);
        internal Color BodyTextColor { get; set; } = Colors.White;
        internal Color BodyExtraTextColor { get; set; } = Colors.LimeGreen;
        internal Color BodyStatusTextColor { get; set; } = Colors.Yellow;
        internal Color ValueBarBgColor { get; set; } = Colors.White;
        internal Color ValueBarFgColor { get; set; } = Colors.Green;
        internal Color FrameColor { get; set; } = Colors.Black;
        /// <summary>
        /// Alpha 127 of 255 is about half opaque, so the panel beneath still shows through the
        /// selection.
        /// </summary>
        internal Color SelectedBgColor { get; set; } = Color.FromArgb(127, 34, 34, 34);

        internal string HeaderFontName { get; set; } = "Segoe UI";
        internal float HeaderFontSize { get; set; } = 14;
        internal string BodyFontName { get; set; } = "Segoe UI";
        internal float BodyFontSize { get; set; } = 12;
        internal string ExtraFontName { get; set; } = "Segoe UI";
        internal float ExtraFontSize { get; set; } = 11;
        internal string StatusFontName { get; set; } = "Segoe UI";
        internal float StatusFontSize { get; set; } = 12;
    }

    internal class MainWindowViewModel
    {
        /// <summary>
        /// The property is get-only, so the collection is never replaced, and anything bound to it
        /// sees adds and removes through its change notifications.
        /// </summary>
        internal ObservableCollection<DeviceWrapper> Devices { get; } = new ObservableCollection<DeviceWrapper>();
        internal ColorScheme ColorScheme { get; } = new ColorScheme();
        /// <summary>
        /// Null until something assigns it.
        /// </summary>
        internal MainWindow Window { get; set; }
    }
}
