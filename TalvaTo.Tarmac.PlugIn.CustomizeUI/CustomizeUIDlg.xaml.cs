/*
 * A WinUI content dialog that lets the user edit ten host UI colors, each shown in its own color
 * picker. The constructor seeds every picker from the current colors reported by
 * PlugIn.HostInterface. Pressing the primary button pushes the picker colors back to the host,
 * signals the end of the batch, and then writes the same colors to disk through
 * UISettings.SaveSettings under PlugInPath. Each reset button puts one picker back to the value
 * held by a freshly constructed UISettings. Closing the dialog is cancelled while WeAreUpdating is
 * true.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Shapes;
using TalvaTo.Tarmac.CustomizeUI.PlugIn;


namespace TalvaTo.Tarmac.PlugIn.CustomizeUI
{
    /// <summary>
    /// CustomizeUIDlg.
    /// </summary>
    public sealed partial class CustomizeUIDlg : ContentDialog
    {
        internal CustomizeUIPlugIn PlugIn { get; private set; }
        internal int ControllerIndex { get; private set; }
        /// <summary>
        /// Starts as a successful Ok result with an empty message, so a caller that reads it after
        /// the dialog closes gets a non-null value.
        /// </summary>
        public PlugIns.TarmacDialogResult Result { get; private set; } = new PlugIns.TarmacDialogResult { Success = true, ResultType = PlugIns.TarmacDialogResultType.Ok, Message = string.Empty };
        internal bool WeAreUpdating { get; private set; }
        internal string PlugInPath { get; private set; } = string.Empty;
        /// <summary>
        /// GetForCurrentThread is null on a thread without a dispatcher queue, so the dialog must
        /// be constructed on the UI thread for this to be usable.
        /// </summary>
        internal Microsoft.UI.Dispatching.DispatcherQueue UIDispatcherQueue { get; private set; }

        public CustomizeUIDlg(CustomizeUIPlugIn plugIn, int controllerIndex, string plugInPath)
        {
            PlugIn = plugIn;
            PlugInPath = plugInPath;
            ControllerIndex = controllerIndex;
            // Captured before InitializeComponent so the queue reflects the constructing thread,
            // not anything set up by the XAML.
            UIDispatcherQueue = Microsoft.UI.Dispatching.DispatcherQueue.GetForCurrentThread();
            this.InitializeComponent();
            // Handlers are attached before the pickers are seeded; setting picker colors below
            // raises no dialog button or closing events.
            PrimaryButtonClick += CustomizeUIDlg_PrimaryButtonClick;
            Closing += CustomizeUIDlg_Closing;

            // Each picker opens showing the color the host uses right now, so pressing the primary
            // button without changes writes back the same ten values.
            ColorPickerHeaderBg.Color = (Windows.UI.Color)PlugIn.HostInterface.GetHeaderBgColor();
            ColorPickerHeaderText.Color = (Windows.UI.Color)PlugIn.HostInterface.GetHeaderTextColor();
            ColorPickerBodyBg.Color = (Windows.UI.Color)PlugIn.HostInterface.GetBodyBgColor();
            ColorPickerBodyText.Color = (Windows.UI.Color)PlugIn.HostInterface.GetBodyTextColor();
            ColorPickerBodyExtraText.Color = (Windows.UI.Color)PlugIn.HostInterface.GetExtraTextColor();
            ColorPickerBodyStatusText.Color = (Windows.UI.Color)PlugIn.HostInterface.GetStatusTextColor();
            ColorPickerValueBarBg.Color = (Windows.UI.Color)PlugIn.HostInterface.GetValueBarBgColor();
            ColorPickerValueBarFg.Color = (Windows.UI.Color)PlugIn.HostInterface.GetValueBarFgColor();
            ColorPickerFrame.Color = (Windows.UI.Color)PlugIn.HostInterface.GetFrameColor();
            ColorPickerSelectedBg.Color = (Windows.UI.Color)PlugIn.HostInterface.GetSelectedBgColor();
        }

        private void CustomizeUIDlg_Closing(ContentDialog sender, ContentDialogClosingEventArgs args)
        {
            // This check applies to every close path, including the primary button, so a close
            // requested during an update leaves the dialog open.
            if(this.WeAreUpdating == true)
            {
                args.Cancel = true;
            }
        }

        /// <summary>
        /// The host is updated before the file is written, so if saving throws, the running UI
        /// already shows the new colors while the stored settings keep the old ones.
        /// </summary>
        private void CustomizeUIDlg_PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            // Apply the settings
            PlugIn.HostInterface.SetHeaderBgColor(ColorPickerHeaderBg.Color);
            PlugIn.HostInterface.SetHeaderTextColor(ColorPickerHeaderText.Color);
            PlugIn.HostInterface.SetBodyBgColor(ColorPickerBodyBg.Color);
            PlugIn.HostInterface.SetBodyTextColor(ColorPickerBodyText.Color);
            PlugIn.HostInterface.SetExtraTextColor(ColorPickerBodyExtraText.Color);
            PlugIn.HostInterface.SetStatusTextColor(ColorPickerBodyStatusText.Color);
            PlugIn.HostInterface.SetValueBarBgColor(ColorPickerValueBarBg.Color);
            PlugIn.HostInterface.SetValueBarFgColor(ColorPickerValueBarFg.Color);
            PlugIn.HostInterface.SetFrameColor(ColorPickerFrame.Color);
            PlugIn.HostInterface.SetSelectedBgColor(ColorPickerSelectedBg.Color);
            // Called once, after all ten setters, so the host can treat the ten changes as one
            // batch rather than reacting to each color separately.
            PlugIn.HostInterface.FinishedUpdatingColors();
            
            // Save the settings
            var uiSettings = new UISettings
            {
                HeaderBgColor = ColorPickerHeaderBg.Color,
                HeaderTextColor = ColorPickerHeaderText.Color,
                BodyBgColor = ColorPickerBodyBg.Color,
                BodyTextColor = ColorPickerBodyText.Color,
                BodyExtraTextColor = ColorPickerBodyExtraText.Color,
                BodyStatusTextColor = ColorPickerBodyStatusText.Color,
                ValueBarBgColor = ColorPickerValueBarBg.Color,
                ValueBarFgColor = ColorPickerValueBarFg.Color,
                FrameColor = ColorPickerFrame.Color,
                SelectedBgColor = ColorPickerSelectedBg.Color,
            };

            // The pickers are read again for the saved object, so the file holds exactly the
            // colors just given to the host.
            uiSettings.SaveSettings(PlugInPath);
        }

        /// <summary>
        /// A new UISettings is built only to read its initial value; the reset changes just this
        /// picker, and nothing reaches the host or the file until the primary button is pressed.
        /// </summary>
        private void SetDefaultColorHeaderBg_Click(object sender, RoutedEventArgs e)
        {
            ColorPickerHeaderBg.Color = new UISettings().HeaderBgColor;
        }

        private void SetDefaultColorHeaderText_Click(object sender, RoutedEventArgs e)
        {
            ColorPickerHeaderText.Color = new UISettings().HeaderTextColor;
        }

        private void SetDefaultColorBodyBg_Click(object sender, RoutedEventArgs e)
        {
            ColorPickerBodyBg.Color = new UISettings().BodyBgColor;
        }

        private void SetDefaultColorBodyText_Click(object sender, RoutedEventArgs e)
        {
            ColorPickerBodyText.Color = new UISettings().BodyTextColor;
        }

        private void SetDefaultColorBodyExtraText_Click(object sender, RoutedEventArgs e)
        {
            ColorPickerBodyExtraText.Color = new UISettings().BodyExtraTextColor;
        }

        private void SetDefaultColorBodyStatusText_Click(object sender, RoutedEventArgs e)
        {
            ColorPickerBodyStatusText.Color = new UISettings().BodyStatusTextColor;
        }

        private void SetDefaultColorValueBarBg_Click(object sender, RoutedEventArgs e)
        {
            ColorPickerValueBarBg.Color = new UISettings().ValueBarBgColor;
        }

        private void SetDefaultColorValueBarFg_Click(object sender, RoutedEventArgs e)
        {
            ColorPickerValueBarFg.Color = new UISettings().ValueBarFgColor;
        }

        private void SetDefaultColorFrame_Click(object sender, RoutedEventArgs e)
        {
            ColorPickerFrame.Color = new UISettings().FrameColor;
        }

        /// <summary>
        /// Like the other reset handlers, this touches one picker only, so the other nine colors
        /// keep whatever the user has chosen.
        /// </summary>
        private void SetDefaultColorSelectedBgColor_Click(object sender, RoutedEventArgs e)
        {
            ColorPickerSelectedBg.Color = new UISettings().SelectedBgColor;
        }
    }
}
