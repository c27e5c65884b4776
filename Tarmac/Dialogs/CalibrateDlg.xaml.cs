/*
 * Runs sensor calibration from a tabbed dialog: tab 0 sets a user-chosen minimum, tab 1 a timed
 * automatic minimum and tab 2 a timed maximum. The primary button sends the matching HID calibrate
 * command on a worker task and cancels the click so the dialog stays open. Closing is blocked
 * while WeAreCalibrating is set. A loop started in the constructor queues a UI refresh every 100
 * ms until WeAreExitingDialog is set. When a worker finishes or fails, it clears the flag, stops
 * that loop and hides the dialog on the UI thread.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using TalvaTo.App.HID;
using TalvaTo.Tarmac.Code;
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace TalvaTo.Tarmac.Dialogs
{
    public sealed partial class CalibrateDlg : ContentDialog
    {
        internal DeviceSensorWrapper SensorWrapper { get; set; }
        internal DispatcherQueue UIDispatcherQueue { get; private set; }
        internal bool WeAreCalibrating { get; private set; }
        internal bool WeAreExitingDialog { get; private set; }
        internal CultureInfo CultureUI { get; private set; } = new CultureInfo("nb-NO");


        public CalibrateDlg(DeviceSensorWrapper sensorWrapper)
        {
            // With zero decimal digits, the "N" format prints whole numbers with this culture's
            // group separator; this must be set before the ToString calls below.
            CultureUI.NumberFormat.NumberDecimalDigits = 0;

            SensorWrapper = sensorWrapper;

            this.DataContext = SensorWrapper;

            this.InitializeComponent();

            textBlockTitle.Text = "Calibration of Sensor: " + sensorWrapper.Sensor.Name;
            labelMinimumCustomCurrentMin.Text = sensorWrapper.Sensor.MinCalibratedValue.ToString("N", CultureUI.NumberFormat);
            labelMinimumCustomCurrentMax.Text = sensorWrapper.Sensor.MaxCalibratedValue.ToString("N", CultureUI.NumberFormat);

            // Captured on the constructor's thread, which is the UI thread; the worker tasks use
            // it because they must not touch controls directly.
            UIDispatcherQueue = DispatcherQueue.GetForCurrentThread();
            Task.Run(() =>
            {
                // Countdown budgets in milliseconds. Each tick subtracts 100 before integer
                // division by 1000, so 46000 first shows 45 (45900 / 1000) and 6000 first shows 5.
                int time45 = 46000;
                int time5 = 6000;
                do
                {
                    // Controls may only be changed on the UI thread, so each refresh is queued
                    // there, while this loop just paces at 100 ms.
                    this.UIDispatcherQueue.TryEnqueue(() =>
                    {
                        // The countdown advances only during a running calibration and only for
                        // the timed tab that is selected; tab 0 has no countdown.
                        if (WeAreCalibrating)
                        {
                            if (tabViewMain.SelectedIndex == 1)
                            {
                                time45 -= 100;
                                var d = (time45 / 1000).ToString("N", CultureUI.NumberFormat);
                                labelMinimum45TimeLeft.Text = $"Calibration has {d} seconds left.";
                            }
                            else if (tabViewMain.SelectedIndex == 2)
                            {
                                time5 -= 100;
                                var d = (time5 / 1000).ToString("N", CultureUI.NumberFormat);
                                labelMaximumTimeLeft.Text = $"Calibration has {d} seconds left.";
                            }
                        }

                        // The live sensor reading refreshes on every tick, whether or not a
                        // calibration is running.
                        labelMinimumCustomCurrentSensorValue.Text = sensorWrapper.Sensor.SensorValue.ToString("N", CultureUI.NumberFormat);
                    });
                    Task.Delay(100).Wait();
                } while (!WeAreExitingDialog);
            });

            this.Closing += CalibrateDlg_Closing;
            this.PrimaryButtonClick += CalibrateDlg_PrimaryButtonClick;
        }


        private void CalibrateDlg_Closing(ContentDialog sender, ContentDialogClosingEventArgs args)
        {
            // Cancelling keeps the dialog open while a HID command is in progress; otherwise the
            // polling loop is told to end.
            if (WeAreCalibrating)
            {
                args.Cancel = true;
            }
            else
            {
                WeAreExitingDialog = true;
            }
        }

        private void numericMinimumCustomValue_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
        {
            // Clamps the custom minimum to the range 0 to the device's HID logical maximum, and a
            // cleared box's NaN becomes 0. Setting Value here raises ValueChanged again, and that
            // second call passes the checks unchanged.
            if (double.IsNaN(sender.Value))
            {
                sender.Value = 0;
            }
            if (sender.Value < 0)
            {
                sender.Value = 0;
            }
            if (sender.Value > SensorWrapper.Sensor.Device.HidLogicalMaxValue)
            {
                sender.Value = SensorWrapper.Sensor.Device.HidLogicalMaxValue;
            }
        }

        private void CalibrateDlg_PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            // A click while a command is running is swallowed and keeps the dialog open.
            if (WeAreCalibrating)
            { args.Cancel = true; return; }

            if (tabViewMain.SelectedIndex == 0)
            {
                WeAreCalibrating = true;
                IsPrimaryButtonEnabled = false;
                IsSecondaryButtonEnabled = false;
                progressMinimumCustom.Visibility = Visibility.Visible;


                // Cancelling the click keeps the dialog open; the worker hides it when done.
                args.Cancel = true;
                // Read on the UI thread before Task.Run, because the worker must not touch the
                // NumberBox. Convert.ToInt32 rounds half to even, so 2.5 gives 2.
                var customMinimum = Convert.ToInt32(numericMinimumCustomValue.Value);
                Task.Run(() => { CalibrateMinimumCustom(customMinimum); });
            }
            else if (tabViewMain.SelectedIndex == 1)
            {
                WeAreCalibrating = true;
                IsPrimaryButtonEnabled = false;
                IsSecondaryButtonEnabled = false;
                progressMinimum45.Visibility = Visibility.Visible;

                args.Cancel = true;
                Task.Run(() => { CalibrateMinimum45(); });
            }
            else if (tabViewMain.SelectedIndex == 2)
            {
                WeAreCalibrating = true;
                IsPrimaryButtonEnabled = false;
                IsSecondaryButtonEnabled = false;
                progressMaximum.Visibility = Visibility.Visible;

                args.Cancel = true;
                Task.Run(() => { CalibrateMaximum(); });
            }
        }

        private void CalibrateMinimumCustom(int customMinimum)
        {
            try
            {
                // Sends the minimum calibration type with the user's value; the timed modes below
                // pass -1 instead.
                TalvaToHID.SendHidCalibrateCommand(SensorWrapper.DeviceWrapper.Device.DevicePath, SensorWrapper.Sensor.MinCalibrationType, customMinimum);
                // Gives the device time to apply the value before its HID reports are read again.
                Thread.Sleep(2000);
                SensorWrapper.DeviceWrapper.Device.UpdateHIDReports();
            }
            finally
            {
                // Runs even if sending or reading throws, so the dialog never stays stuck with
                // closing blocked.
                this.UIDispatcherQueue.TryEnqueue(() => 
                {
                    // Cleared before Hide, because the Closing handler cancels while this flag is
                    // true.
                    WeAreCalibrating = false;
                    WeAreExitingDialog = true;
                    Hide();
                });
            }
        }

        private void CalibrateMinimum45()
        {
            try
            {
                TalvaToHID.SendHidCalibrateCommand(SensorWrapper.DeviceWrapper.Device.DevicePath, SensorWrapper.Sensor.MinCalibrationType, -1);
                // 47000 ms is one second longer than the 46000 ms countdown budget shown on tab 1.
                Thread.Sleep(47000);
                SensorWrapper.DeviceWrapper.Device.UpdateHIDReports();
            }
            finally
            {
                this.UIDispatcherQueue.TryEnqueue(() =>
                {
                    WeAreCalibrating = false;
                    WeAreExitingDialog = true;
                    Hide();
                });
            }
        }

        private void CalibrateMaximum()
        {
            try
            {
                TalvaToHID.SendHidCalibrateCommand(SensorWrapper.DeviceWrapper.Device.DevicePath, SensorWrapper.Sensor.MaxCalibrationType, -1);
                // 7000 ms is one second longer than the 6000 ms countdown budget shown on tab 2.
                Thread.Sleep(7000);
                SensorWrapper.DeviceWrapper.Device.UpdateHIDReports();
            }
            finally
            {
                this.UIDispatcherQueue.TryEnqueue(() =>
                {
                    WeAreCalibrating = false;
                    WeAreExitingDialog = true;
                    Hide();
                });
            }
        }
    }
}
