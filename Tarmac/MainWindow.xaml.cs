using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using TalvaTo.App.Detector;
using TalvaTo.App.Log;
using TalvaTo.App.Services;
using TalvaTo.App.Services.Op;
using TalvaTo.App.Services.Payload;
using TalvaTo.Ignition.Code;
using TalvaTo.Tarmac.ABS.PlugIn;
using TalvaTo.Tarmac.Code;
using TalvaTo.Tarmac.Code.Settings;
using TalvaTo.Tarmac.Dialogs;
using TalvaTo.Tarmac.PGA.PlugIn;
using TalvaTo.Tarmac.PlugIn;
using TalvaTo.Tarmac.PlugIn.CustomizeUI;
using TalvaTo.Tarmac.PlugIn.HIDD;
using TalvaTo.Tarmac.PlugIns;
using TalvaTo.Tarmac.Statistics.PlugIn;
using TalvaTo.Tarmac.ViewModel;
using Windows.Graphics;
using Windows.UI;

namespace TalvaTo.Tarmac
{
    /// <summary>
    /// One panel per connected controller with its sensors; the plug-ins are reached through the
    /// Plug-ins menu and a sensor's context menu.
    /// </summary>
    public sealed partial class MainWindow : Window
    {
        internal MainWindowViewModel ViewModel { get; } = new MainWindowViewModel();
        internal PlugInHost PlugInHost { get; }

        /// <summary>
        /// A DispatcherTimer ticks on the UI thread, here every 500 ms, so plug-ins are updated and
        /// the status bar redrawn twice a second.
        /// </summary>
        private readonly DispatcherTimer updateTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(500) };
        /// <summary>
        /// The Border last tapped. It is null until the first tap, and then the selected controller
        /// falls back to index 0.
        /// </summary>
        private Border selectedPanel;
        private Color selectedDevicePanelBackgroundColor;

        public MainWindow()
        {
            InitializeComponent();
            ViewModel.Window = this;
            itemsControlDevices.ItemsSource = ViewModel.Devices;
            SelectedDevicePanelBackgroundColor = ViewModel.ColorScheme.SelectedBgColor;
            SetTopMostWindow(TarmacAppSettings.Settings.TopMostWindow);
            // A saved width of zero or less counts as no saved placement, and the window keeps its
            // default position.
            if (TarmacAppSettings.Settings.EnableStartupMemory && TarmacAppSettings.Settings.WindowWidth > 0)
                AppWindow.MoveAndResize(new RectInt32(TarmacAppSettings.Settings.WindowX, TarmacAppSettings.Settings.WindowY, TarmacAppSettings.Settings.WindowWidth, TarmacAppSettings.Settings.WindowHeight));
            SetStatusColors();

            PlugInHost = new PlugInHost(ViewModel);
            ITarmacPlugInInterface[] plugIns = { new ABSPlugin(), new PGAPlugIn(), new StatisticsPlugIn(), new HIDDPlugIn(), new CustomizeUIPlugIn() };
            foreach (var plugIn in plugIns)
            {
                PlugInHost.AddPlugIn(plugIn, TarmacDirectories.PlugInDirectory);
            }
            // Only authorized plug-ins that change the display load their settings here, before
            // the detector starts adding devices.
            foreach (var data in PlugInHost.PlugIns.Where(data => data.Ability.UIDisplayChanges && data.PlugIn.GetIsAuthorized()))
            {
                data.PlugIn.LoadSettings();
            }
            BuildPlugInMenu();

            // Subscribed before Start, so any event Start raises already has its handler.
            App.Detector.OnInserted += Detector_OnInserted;
            App.Detector.OnRemoved += Detector_OnRemoved;
            try
            {
                App.Detector.Start();
            }
            catch (Exception ex)
            {
                // A failed start is logged and the window still opens, just with no devices
                // listed.
                TalvaToLog.ApplicationLog?.LogError("[MainWindow].MainWindow | Failed to start the detector.", ex.Message);
            }

            updateTimer.Tick += (sender, e) =>
            {
                PlugInHost.UpdatePlugIns();
                // Status texts of the active status-bar plug-ins, joined by three spaces; with
                // none, the bar is empty.
                textBlockStatus.Text = string.Join("   ", ActivePlugIns(ability => ability.StatusBar).Select(data => data.PlugIn.GetStatusBarText()));
            };
            updateTimer.Start();
            Closed += MainWindow_Closed;
        }

        /// <summary>
        /// Stops what would keep the program alive, and keeps the window's place for the next start.
        /// </summary>
        private void MainWindow_Closed(object sender, WindowEventArgs args)
        {
            // The timer stops first, so no tick reaches the plug-ins while devices are being
            // stopped.
            updateTimer.Stop();
            App.Detector.Stop();
            foreach (DeviceWrapper wrapper in ViewModel.Devices)
            {
                wrapper.Device.StopGathering();
            }
            // Placement is saved only from the restored state, so a maximized or minimized window
            // does not overwrite the last normal size and position.
            if (AppWindow.Presenter is OverlappedPresenter { State: OverlappedPresenterState.Restored })
            {
                TarmacAppSettings.Settings.WindowX = AppWindow.Position.X;
                TarmacAppSettings.Settings.WindowY = AppWindow.Position.Y;
                TarmacAppSettings.Settings.WindowWidth = AppWindow.Size.Width;
                TarmacAppSettings.Settings.WindowHeight = AppWindow.Size.Height;
                TarmacAppSettings.Save();
            }
        }

        /// <summary>
        /// The background of the device panel the user last clicked.
        /// </summary>
        internal Color SelectedDevicePanelBackgroundColor
        {
            get => selectedDevicePanelBackgroundColor;
            set
            {
                selectedDevicePanelBackgroundColor = value;
                // Before any panel is tapped only the colour is stored; the next tap applies it.
                if (selectedPanel != null) selectedPanel.Background = new SolidColorBrush(value);
            }
        }

        /// <summary>
        /// The status bar's text is drawn in the scheme's status text colour on its body background.
        /// </summary>
        internal void SetStatusColors()
        {
            borderStatus.Background = new SolidColorBrush(ViewModel.ColorScheme.BodyBgColor);
            textBlockStatus.Foreground = new SolidColorBrush(ViewModel.ColorScheme.BodyStatusTextColor);
        }

        internal void SetTopMostWindow(bool topMost)
        {
            if (AppWindow.Presenter is OverlappedPresenter presenter)
                presenter.IsAlwaysOnTop = topMost;
        }

        /// <summary>
        /// Plug-ins that are licensed and switched on, and whose abilities include the one asked.
        /// </summary>
        private PlugInData[] ActivePlugIns(Func<TarmacPlugInAbility, bool> ability)
        {
            return PlugInHost.PlugIns.Where(data => ability(data.Ability) && data.PlugIn.GetIsAuthorized() && data.PlugIn.GetIsEnabled()).ToArray();
        }

        /// <summary>
        /// IndexOf gives -1 when no panel is selected or its device has been removed; Math.Max
        /// turns that into 0, the first controller.
        /// </summary>
        private int SelectedControllerIndex => Math.Max(0, ViewModel.Devices.IndexOf(selectedPanel?.DataContext as DeviceWrapper));

        private void Detector_OnInserted(object sender, TalvaToDevice device)
        {
            // Moves onto the window's dispatcher so the bound Devices collection only changes on
            // the UI thread, whatever thread raised the event.
            DispatcherQueue.TryEnqueue(() =>
            {
                ViewModel.Devices.Add(new DeviceWrapper(device, ViewModel.ColorScheme));
                device.StartGathering();
            });
        }

        private void Detector_OnRemoved(object sender, TalvaToDevice device)
        {
            DispatcherQueue.TryEnqueue(() =>
            {
                device.StopGathering();
                DeviceWrapper wrapper = ViewModel.Devices.FirstOrDefault(w => w.Device == device);
                if (wrapper != null) ViewModel.Devices.Remove(wrapper);
            });
        }

        private void DevicePanel_Tapped(object sender, TappedRoutedEventArgs e)
        {
            if (selectedPanel != null) selectedPanel.Background = null;
            selectedPanel = (Border)sender;
            // Assigning the field's own value back runs the setter, which paints the newly
            // selected panel.
            SelectedDevicePanelBackgroundColor = selectedDevicePanelBackgroundColor;
        }

        private void MenuExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private async Task<ContentDialogResult> ShowDialogAsync(ContentDialog dialog)
        {
            // A ContentDialog in a desktop window needs a XamlRoot before ShowAsync, so every
            // dialog goes through here.
            dialog.XamlRoot = Content.XamlRoot;
            return await dialog.ShowAsync();
        }

        private async void MenuAbout_Click(object sender, RoutedEventArgs e)
        {
            await ShowDialogAsync(new AboutDlg());
        }

        private async void MenuSettings_Click(object sender, RoutedEventArgs e)
        {
            await ShowDialogAsync(new AppSettingsDlg(this));
        }

        private async void MenuCrashRecovery_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new CrashRecoveryDlg();
            await ShowDialogAsync(dialog);
            // Read after ShowAsync returns. The dialog refuses to close while recovery runs, so
            // the issue is final by then.
            if (dialog.RanWithIssues)
                await ShowTextAsync("Crash recovery", dialog.IssueMessage, null);
        }

        private async void MenuChangeFirmware_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new ChangeFirmwareDlg((DeviceWrapper)((FrameworkElement)sender).Tag);
            await ShowDialogAsync(dialog);
            if (dialog.RanWithIssues)
                await ShowTextAsync("Change firmware", dialog.IssueMessage, null);
        }

        /// <summary>
        /// Shows the wait dialog while HQ answers an op; any answer at all means HQ was reached.
        /// </summary>
        private async void MenuConnectToServer_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new ConnectToServerDlg();
            // Not awaited, so the wait dialog is shown while the op is in flight.
            Task<ContentDialogResult> showing = ShowDialogAsync(dialog);
            string reply = await WSProxy.ExecuteOpAsync(new StringPayload(new TarmacOp().ToString(), PayloadType.Clean).ToPayload());
            dialog.Hide();
            // Awaiting the hidden dialog lets it finish closing before the next one opens, since
            // only one ContentDialog may be open at a time.
            await showing;
            // A null or empty reply is the only sign of failure that is checked.
            await ShowTextAsync("TalvaTo HQ", string.IsNullOrEmpty(reply) ? $"HQ at {WSProxy.WebServiceUrl} could not be reached." : $"Connected to HQ at {WSProxy.WebServiceUrl}.", null);
        }

        private async void SensorCalibrate_Click(DeviceSensorWrapper sensor)
        {
            await ShowDialogAsync(new CalibrateDlg(sensor));
        }

        /// <summary>
        /// Per plug-in: switch it on or off, its settings dialog, and its licence.
        /// </summary>
        private void BuildPlugInMenu()
        {
            menuBarItemPlugIns.Items.Clear();
            foreach (PlugInData data in PlugInHost.PlugIns)
            {
                var menu = new MenuFlyoutSubItem() { Text = data.Ability.Name };
                var enabled = new ToggleMenuFlyoutItem() { Text = "Enabled", IsChecked = data.PlugIn.GetIsEnabled(), IsEnabled = data.PlugIn.GetIsAuthorized() };
                // Rebuilding after a toggle refreshes the Settings item, whose enabled state
                // depends on this flag.
                enabled.Click += (sender, e) => { data.PlugIn.SetIsEnabled(enabled.IsChecked); BuildPlugInMenu(); };
                var settings = new MenuFlyoutItem() { Text = "Settings...", IsEnabled = data.PlugIn.GetIsAuthorized() && data.PlugIn.GetIsEnabled() };
                settings.Click += (sender, e) => ShowPlugInSettings(data);
                var request = new MenuFlyoutItem() { Text = "Request licence key..." };
                request.Click += async (sender, e) => await RequestLicenseAsync(data);
                var enter = new MenuFlyoutItem() { Text = "Enter licence key..." };
                enter.Click += async (sender, e) => await EnterLicenseAsync(data);
                menu.Items.Add(enabled);
                menu.Items.Add(settings);
                menu.Items.Add(new MenuFlyoutSeparator());
                menu.Items.Add(request);
                menu.Items.Add(enter);
                menuBarItemPlugIns.Items.Add(menu);
            }
        }

        private async void ShowPlugInSettings(PlugInData data)
        {
            try
            {
                // A null result means there is nothing to report. The catch keeps a plug-in's
                // exception from escaping this async void method.
                TarmacDialogResult result = data.PlugIn.ShowSettingsDialog(SelectedControllerIndex, Content.XamlRoot);
                if (result != null && !result.Success)
                    await ShowTextAsync(data.Ability.Name, result.Message, null);
            }
            catch (Exception ex)
            {
                TalvaToLog.ApplicationLog?.LogError("[MainWindow].ShowPlugInSettings", ex.Message);
            }
        }

        /// <summary>
        /// The user sends the request key to TalvaTo and gets a licence key back.
        /// </summary>
        private async Task RequestLicenseAsync(PlugInData data)
        {
            string email = await ShowTextAsync($"Request a {data.Ability.Name} licence", "Your e-mail address:", string.Empty);
            // ShowTextAsync returns null on Cancel, so both a cancelled entry and a blank one stop
            // here.
            if (string.IsNullOrWhiteSpace(email)) return;
            string requestKey = PlugInLicense.CreateNew(email.Trim(), data.Ability.Name).ToRequestLicenseKey();
            // The key is placed in the text box so the user can copy it.
            await ShowTextAsync($"Request a {data.Ability.Name} licence", "Send this request key to TalvaTo:", requestKey);
        }

        private async Task EnterLicenseAsync(PlugInData data)
        {
            string key = await ShowTextAsync($"{data.Ability.Name} licence", "The licence key you received:", string.Empty);
            if (string.IsNullOrWhiteSpace(key)) return;
            data.PlugIn.SetLicense(key.Trim());
            // Rebuilt whether or not the key was accepted, so the menu reflects the new
            // authorization state.
            BuildPlugInMenu();
            if (!data.PlugIn.GetIsAuthorized())
                await ShowTextAsync($"{data.Ability.Name} licence", "The licence key is not valid.", null);
        }

        /// <summary>
        /// A message, with a text box under it when text is not null; returns the box's text when
        /// the user presses OK, else null.
        /// </summary>
        private async Task<string> ShowTextAsync(string title, string message, string text)
        {
            var panel = new StackPanel() { Spacing = 8 };
            panel.Children.Add(new TextBlock() { Text = message, TextWrapping = TextWrapping.Wrap });
            // Null hides the box, while an empty string shows an empty one. On OK the box text is
            // returned even when hidden, so message-only calls get an empty string.
            var box = new TextBox() { Text = text ?? string.Empty, TextWrapping = TextWrapping.Wrap, Visibility = text == null ? Visibility.Collapsed : Visibility.Visible };
            panel.Children.Add(box);
            var dialog = new ContentDialog() { Title = title, Content = panel, PrimaryButtonText = "OK", CloseButtonText = "Cancel", XamlRoot = Content.XamlRoot };
            return await dialog.ShowAsync() == ContentDialogResult.Primary ? box.Text : null;
        }

        /// <summary>
        /// Calibration, then the sensor menus of the active plug-ins that offer one.
        /// </summary>
        private void SensorPanel_RightTapped(object sender, RightTappedRoutedEventArgs e)
        {
            var panel = (FrameworkElement)sender;
            var sensor = (DeviceSensorWrapper)panel.DataContext;
            // The indices are fixed when the menu opens and captured by every item's click
            // handler.
            int controllerIndex = ViewModel.Devices.IndexOf(sensor.DeviceWrapper);
            int sensorIndex = sensor.DeviceWrapper.Sensors.IndexOf(sensor);
            var flyout = new MenuFlyout();
            var calibrate = new MenuFlyoutItem() { Text = "Calibrate..." };
            calibrate.Click += (s, args) => SensorCalibrate_Click(sensor);
            flyout.Items.Add(calibrate);
            foreach (PlugInData data in ActivePlugIns(ability => ability.SensorActionMenu))
            {
                foreach (TarmacMenuItem item in data.PlugIn.GetSensorActionMenuItems(controllerIndex, sensorIndex))
                    flyout.Items.Add(ToMenuItem(data.PlugIn, item, controllerIndex, sensorIndex));
            }
            flyout.ShowAt(panel, e.GetPosition(panel));
        }

        private static MenuFlyoutItemBase ToMenuItem(ITarmacPlugInInterface plugIn, TarmacMenuItem item, int controllerIndex, int sensorIndex)
        {
            if (item.IsSeparator) return new MenuFlyoutSeparator();
            // The icon is a Symbol name; an unknown name gives no icon rather than an exception.
            IconElement icon = item.Icon != null && Enum.TryParse(item.Icon, out Symbol symbol) ? new SymbolIcon(symbol) : null;
            // An item with children becomes a submenu, and its own Id never reaches the plug-in.
            if (item.SubMenuItems.Count > 0)
            {
                var sub = new MenuFlyoutSubItem() { Text = item.Name, Icon = icon };
                foreach (TarmacMenuItem child in item.SubMenuItems)
                    sub.Items.Add(ToMenuItem(plugIn, child, controllerIndex, sensorIndex));
                return sub;
            }
            // Radio is tested before toggle, so an item flagged as both becomes a radio item.
            MenuFlyoutItem menuItem = item.IsRadio ? new RadioMenuFlyoutItem() { IsChecked = item.IsChecked }
                : item.IsToggle ? new ToggleMenuFlyoutItem() { IsChecked = item.IsChecked }
                : new MenuFlyoutItem();
            menuItem.Text = item.Name;
            menuItem.Icon = icon;
            menuItem.IsEnabled = item.Enabled;
            menuItem.Click += (sender, e) => plugIn.HandleSensorActionMenuClick(controllerIndex, sensorIndex, item.Id);
            return menuItem;
        }
    }
}
