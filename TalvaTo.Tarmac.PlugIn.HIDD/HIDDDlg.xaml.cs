/*
 * Shows a modal dialog that lets the user edit a controller's HID manufacturer, model and serial
 * strings and send them to the host. The constructor fills the three fields from the host.
 * Pressing Set validates them, locks the controls and runs the host update on a worker thread
 * while the dialog stays open. WeAreUpdating is shared between that worker and the Closing handler
 * so the dialog cannot be dismissed mid-update, and the worker clears it before asking the UI
 * thread to call Hide. The outcome is left in Result.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using TalvaTo.Tarmac.PlugIns;
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;

namespace TalvaTo.Tarmac.PlugIn.HIDD
{
    public sealed partial class HiddDlg: ContentDialog
    {
        internal HIDDPlugIn PlugIn { get; private set; }

        internal int ControllerIndex { get; private set; }
        /// <summary>
        /// Set by the Set handler on the UI thread and cleared by the worker thread; while it is
        /// true, every close attempt is cancelled.
        /// </summary>
        internal bool WeAreUpdating { get; private set; } = false;

        internal DispatcherQueue UIDispatcherQueue { get; private set; }

        /// <summary>
        /// Starts as a successful Nop; only the update path replaces it, either with the host's
        /// result or with an Error carrying the exception message.
        /// </summary>
        public TarmacDialogResult Result { get; private set; } = new TarmacDialogResult() {
            Success = true,
            ResultType = TarmacDialogResultType.Nop,
            Message = string.Empty
        };

        public HiddDlg(HIDDPlugIn plugIn, int controllerIndex)
        {
            PlugIn = plugIn;
            ControllerIndex = controllerIndex;

            // Captured here because the constructor runs on the UI thread; the worker later uses
            // it to run Hide, which must execute on that thread.
            UIDispatcherQueue = DispatcherQueue.GetForCurrentThread();

            InitializeComponent();

            Result.Success = true;
            Result.ResultType = TarmacDialogResultType.Nop;
            Result.Message = string.Empty;

            PrimaryButtonClick += HiddDlg_PrimaryButtonClick;
            Closing += HiddDlg_Closing;

            // The fields start with the host's current values for this controller, so pressing Set
            // without edits resends those values.
            TextBoxHidManufacturer.Text = PlugIn.HostInterface.GetManufacturer(controllerIndex);
            TextBoxHidModel.Text = PlugIn.HostInterface.GetModel(controllerIndex);
            TextBoxHidSerial.Text = PlugIn.HostInterface.GetSerial(controllerIndex);
        }

        private void HiddDlg_Closing(ContentDialog sender, ContentDialogClosingEventArgs args)
        {
            if (WeAreUpdating)
            {
                // Blocks any close, including the queued Hide, while the worker is still running.
                args.Cancel = true;
                return;
            }
        }

        private void HiddDlg_PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            // Any empty or whitespace-only field cancels the click, which leaves the dialog open
            // and sends nothing to the host.
            if (string.IsNullOrEmpty(TextBoxHidManufacturer.Text) || string.IsNullOrWhiteSpace(TextBoxHidManufacturer.Text)) { args.Cancel = true; return; }
            if (string.IsNullOrEmpty(TextBoxHidModel.Text) || string.IsNullOrWhiteSpace(TextBoxHidModel.Text)) { args.Cancel = true; return; }
            if (string.IsNullOrEmpty(TextBoxHidSerial.Text) || string.IsNullOrWhiteSpace(TextBoxHidSerial.Text)) { args.Cancel = true; return; }

            WeAreUpdating = true;
            // Disabling the inputs and the Set button prevents edits or a second update while the
            // first one runs.
            TextBoxHidManufacturer.IsEnabled = false; ButtonHidSetDefaultManufacturer.IsEnabled = false;
            TextBoxHidModel.IsEnabled = false; ButtonHidSetDefaultModel.IsEnabled = false;
            TextBoxHidSerial.IsEnabled = false; ButtonHidSetDefaultSerial.IsEnabled = false;
            CheckBoxReset.IsEnabled = false; IsPrimaryButtonEnabled = false;
            ProgressBarSet.Visibility = Visibility.Visible;

            // The values are copied on the UI thread because the controls cannot be read from the
            // worker thread.
            var manufacturer = TextBoxHidManufacturer.Text;
            var model = TextBoxHidModel.Text;
            var serial = TextBoxHidSerial.Text;
            // IsChecked is nullable, so an indeterminate (null) state counts as no reset.
            var doReset = CheckBoxReset.IsChecked.HasValue && CheckBoxReset.IsChecked.Value;
            Task.Run(
                () =>
                {
                    try
                    {
                        PerformUpdateProc(manufacturer, model, serial, doReset);
                    }
                    catch (Exception ex)
                    {
                        Result = new TarmacDialogResult() { Success = false, ResultType = TarmacDialogResultType.Error, Message = ex.Message };
                    }
                    // Cleared before Hide is queued; otherwise the Closing handler would cancel
                    // that Hide and the dialog would stay open.
                    WeAreUpdating = false;
                    UIDispatcherQueue.TryEnqueue(
                        () =>
                        {
                            Hide();
                        });
                });

            // Keeps the dialog open after Set; it closes only through the Hide queued by the
            // worker.
            args.Cancel = true;
        }

        private void PerformUpdateProc(string manufacturer, string model, string serial, bool doReset)
        {
            // The host's result replaces the default Nop result. ShowSettingsDialog has returned
            // before Set is pressed, so the outcome stays with the dialog.
            Result = PlugIn.HostInterface.SetHIDDescriptors(ControllerIndex, manufacturer, model, serial);

            // The device is reset only when the descriptor write succeeded and the box was ticked.
            // An exception from either host call reaches the worker's catch, which replaces Result
            // with an Error.
            if (Result.Success)
            {
                if (doReset)
                {
                    
                    // This fixed two-second pause runs on the worker thread, so the UI stays
                    // responsive with the progress bar shown.
                    Thread.Sleep(2000);

                    PlugIn.HostInterface.ResetDevice(ControllerIndex);
                }
            }
        }

        private void ButtonHidSetDefaultSerial_Click(object sender, RoutedEventArgs e)
        {
            var now = DateTime.Now;
            var usCulture = new System.Globalization.CultureInfo("en-US");
            usCulture.NumberFormat.NumberDecimalDigits = 0;
            // Builds a sortable local timestamp to the second, then appends the milliseconds
            // zero-padded to three digits, so 7 ms becomes ".007".
            TextBoxHidSerial.Text = $"{now.ToString("s")}.{now.Millisecond.ToString("D3", usCulture)}";
        }

        private void ButtonHidSetDefaultModel_Click(object sender, RoutedEventArgs e)
        {
            TextBoxHidModel.Text = $"TalvaTo Brake Controller";

        }

        private void ButtonHidSetDefaultManufacturer_Click(object sender, RoutedEventArgs e)
        {
            TextBoxHidManufacturer.Text = $"TalvaTo Simulation Technology";
        }
    }
}
