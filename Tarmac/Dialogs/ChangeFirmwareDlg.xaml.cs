/*
 * Lets the user pick a compatible firmware for the connected device and flashes it. The
 * constructor asks a web service for the firmware list and fills the list view. Pressing the
 * primary button keeps the dialog open, locks its controls and runs PerformUpdateProc on a worker
 * thread. That method downloads the image, resets the device and finds its COM port again, then
 * picks an uploader by the platform name the device reports. Each uploader writes a temporary
 * FW.bin, runs a batch script through RunUploader and removes the file. Failures are recorded in
 * RanWithIssues, IssueType and IssueMessage rather than thrown, and the dialog hides itself when
 * the work ends.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using Path = System.IO.Path;
using ItSoftware.Core.Extensions;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Xaml.Media;
using Windows.UI;
using Windows.Foundation;
using Windows.Foundation.Collections;
using System.Xml.Linq;
using System.Text;
using System.Diagnostics;
using TalvaTo.Tarmac.Code;
using TalvaTo.App.Services;
using TalvaTo.App.Services.Firmware;
using TalvaTo.App.Services.Payload;
using TalvaTo.App.Services.Op;
using TalvaTo.App.Crypt;
using TalvaTo.Ignition.Code;
using TalvaTo.App.Extensions;
using TalvaTo.App.Detector;
using TalvaTo.App.Log;

namespace TalvaTo.Tarmac.Dialogs
{
    public sealed partial class ChangeFirmwareDlg : ContentDialog
    {
        /// <summary>
        /// The device being updated; its product name, firmware software ID, platform name and
        /// bootloader name drive the whole flow.
        /// </summary>
        internal DeviceWrapper DeviceWrapper { get; set; }

        /// <summary>
        /// Captured in the constructor so the worker thread and the async retrieval can push UI
        /// updates back to the thread that built the dialog.
        /// </summary>
        internal DispatcherQueue UIDispatcherQueue { get; private set; }

        /// <summary>
        /// Rows are added here and bound to the list view only after the whole service response has
        /// been parsed.
        /// </summary>
        internal ObservableCollection<ListViewItemFirmware> FirmwareItems { get; } = new ObservableCollection<ListViewItemFirmware>();

        /// <summary>
        /// Set to true by any failed step, together with IssueType and IssueMessage. Nothing in
        /// this class resets it, so a later failure only overwrites the type and message.
        /// </summary>
        internal bool RanWithIssues { get; private set; } = false;

        internal TarmacMessageType IssueType { get; private set; }

        internal string IssueMessage { get; private set; } = string.Empty;

        /// <summary>
        /// True while a flash runs. Both button handlers cancel the click while it is set, so the
        /// dialog cannot be closed mid-update. It is only read and written on the UI thread.
        /// </summary>
        private bool PerformingChangeFirmware = false;

        internal ChangeFirmwareDlg(DeviceWrapper deviceWrapper)
        {
            DeviceWrapper = deviceWrapper;

            // Must run before textBlockTitle and the other named controls are touched.
            InitializeComponent();

            this.textBlockTitle.Text = "Change Firmware: " + deviceWrapper.Device.ProductName;

            this.UIDispatcherQueue = DispatcherQueue.GetForCurrentThread();

            // Fire-and-forget: the dialog can appear while the firmware list is still being
            // fetched.
            this.RetrieveCompatibleFirmwares();

            this.CloseButtonClick += ChangeFirmwareDlg_CloseButtonClick;
        }

        private void ChangeFirmwareDlg_CloseButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            // Cancelling the close keeps the dialog up until the worker's queued callback hides
            // it.
            if (PerformingChangeFirmware)
            {
                args.Cancel = true;
                return;
            }
        }

        private void ContentDialog_PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            if (PerformingChangeFirmware)
            {
                args.Cancel = true;
                return;
            }

            // With nothing selected, the click is swallowed and the dialog stays open.
            if (this.listViewFirmwares.SelectedItem == null)
            {
                args.Cancel = true;
                return;
            }

            ListViewItemFirmware item = this.listViewFirmwares.SelectedItem as ListViewItemFirmware;

            if (item == null)
            {
                // Unlike the checks above, these early returns leave args.Cancel false, so the
                // dialog closes with the error recorded.
                this.RanWithIssues = true;
                this.IssueType = TarmacMessageType.Error;
                this.IssueMessage = "SelectedItem was not of type ListViewItemFirmware.";
                return;
            }

            DeviceFirmwareResult? firmwareResult = item.Tag as DeviceFirmwareResult;

            if (firmwareResult == null)
            {
                this.RanWithIssues = true;
                this.IssueType = TarmacMessageType.Error;
                this.IssueMessage = "DeviceFirmwareResult was null.";
                return;
            }

            // Lock the UI before starting the worker. Only the queued callback below undoes all of
            // these settings.
            this.IsPrimaryButtonEnabled = false;
            this.IsSecondaryButtonEnabled = false;
            this.PerformingChangeFirmware = true;
            this.progressChangeFirmware.IsEnabled = true;
            this.progressChangeFirmware.Visibility = Visibility.Visible;
            this.listViewFirmwares.IsEnabled = false;

            // PerformUpdateProc blocks on the download and on the uploader process, so it runs off
            // the UI thread. It catches every exception itself, so the UI restore below always
            // gets queued.
            System.Threading.Tasks.Task.Run(() =>
            {
                this.PerformUpdateProc(firmwareResult);

                // Restoring the controls and calling Hide must happen on the dialog's thread,
                // hence the queue.
                this.UIDispatcherQueue.TryEnqueue(() =>
                {
                    this.progressChangeFirmware.IsEnabled = false;
                    this.progressChangeFirmware.Visibility = Visibility.Collapsed;
                    this.listViewFirmwares.IsEnabled = true;
                    this.IsPrimaryButtonEnabled = true;
                    this.IsSecondaryButtonEnabled = true;
                    this.PerformingChangeFirmware = false;
                    this.Hide();
                });
            });

            // Default
            args.Cancel = true;
        }

        /// <summary>
        /// async void: exceptions from the service call or XML parsing are logged here and leave
        /// the list empty. A null or empty response leaves the list empty without reporting an
        /// issue.
        /// </summary>
        private async void RetrieveCompatibleFirmwares()
        {
            try
            {
                // The request carries the device's firmware software ID and the beta setting as
                // text ("True" or "False"), packed as a clean payload.
                StringPayload payload = new StringPayload(new TarmacOp()
                {
                    Action = TarmacOpAction.RetrieveFirmwares,
                    Argument1 = this.DeviceWrapper.Device.GetFirmwareSoftwareID(),
                    Argument2 = Code.Settings.TarmacAppSettings.Settings.EnableBetaSoftware.ToString()
                }.ToString(), TalvaTo.App.Services.Payload.PayloadType.Clean);

                string[] res = await WSProxy.ExecuteAsync(payload.ToPayload(), new string[] { }, new string[] { });
                if (res == null)
                {
                    return;
                }

                if (res.Length == 0)
                {
                    return;
                }

                // Only the first response element is used. It is read back as a payload whose
                // Content is an XML document.
                StringPayload plOut = new StringPayload(res[0], TalvaTo.App.Services.Payload.PayloadType.Payload);

                XDocument doc = XDocument.Parse(plOut.Content);
      
                // Each child element of the root becomes one list row, and its XML text is passed
                // whole to DeviceFirmwareResult for parsing.
                doc.Root.Elements().ItsForEach(x =>
                    {
                        DeviceFirmwareResult item = new DeviceFirmwareResult(x.ToString());
                        ListViewItemFirmware listViewItemFirmware = new ListViewItemFirmware();
                        // Example: a name of "TalvaTo Wheel Base" is shown as "Wheel Base".
                        listViewItemFirmware.Name = item.Name.Replace("TalvaTo", "").Trim();
                        listViewItemFirmware.Beta = item.IsBetaName;
                        // Example: major 2 and minor 5 give "v2.5".
                        listViewItemFirmware.Version = $"v{item.VersionMajor}.{item.VersionMinor}";

                        listViewItemFirmware.Upgrade = item.ExtraFileInformation;

                        // The parsed result is stored in Tag; the primary button handler reads it
                        // back from the selected item.
                        listViewItemFirmware.Tag = item;

                        this.FirmwareItems.Add(listViewItemFirmware);
                    });

                // ItemsSource is set once, after all rows are added, and on the UI thread.
                this.UIDispatcherQueue.TryEnqueue(() =>
                {
                    this.listViewFirmwares.ItemsSource = this.FirmwareItems;
                });
            
            }
            catch (Exception ex)
            {
                TalvaToLog.ApplicationLog?.LogError("ChangeFirmwareDlgWindow.RetrieveCompatibleFirmwares", ex.ItsRenderException());
            }
        }

        private void PerformUpdateProc(DeviceFirmwareResult firmwareResult)
        {
            try
            {
                // Runs on the worker thread. Every failure below is reported through the issue
                // properties; none is thrown.
                byte[] fw = DeviceFirmwareResult.DownloadFirmware(firmwareResult);

                if (fw == null || fw.Length == 0)
                {
                    this.RanWithIssues = true;
                    this.IssueType = TarmacMessageType.Error;
                    this.IssueMessage = "Was not able to download firmware.";
                    return;
                }

                // The uploaders receive the port found after the device reattaches from this
                // reset.
                TalvaToComPortData? com = TalvaToDetector.ResetDeviceAndDetectComNameOnReAttach(this.DeviceWrapper.Device, 10000);

                if (com == null)
                {
                    this.RanWithIssues = true;
                    this.IssueType = TarmacMessageType.Error;
                    this.IssueMessage = "Did not detect any attached TalvaTo devices.";
                    return;
                }

                // The platform name arrives as ASCII bytes and must match one of these strings
                // exactly. For example, "samd51-NG" goes to OnUpdateBossac and "atmega32u4" goes
                // to OnUpdateAvrDude.
                string platformName = Encoding.ASCII.GetString(this.DeviceWrapper.Device.HardwareInformation.CopyPlatformNameToManagedArray());
                if (platformName == "sam3x8e" || platformName == "sam3x8e-NG" || platformName == "samd51-NG" || platformName == "samd21g-NG")
                {
                    this.OnUpdateBossac(firmwareResult, fw, com);
                }
                else if (platformName == "atmega32u4" || platformName == "atmega32u4-NG")
                {
                    this.OnUpdateAvrDude(firmwareResult, fw, com);
                }
                else if (platformName == "portentaH7-NG")
                {
                    this.OnUpdateDfuUtil(firmwareResult, fw, com);
                }
                else
                {
                    this.RanWithIssues = true;
                    this.IssueType = TarmacMessageType.Error;
                    this.IssueMessage = "Did not detect a known platform on TalvaTo device.";
                    return;
                }
            }
            catch (Exception ex)
            {
                // The full exception text goes to the log, while the short form becomes the
                // message reported in IssueMessage.
                TalvaToLog.ApplicationLog?.LogError("ChangeFirmwareDlgWindow.PerformUpdateProc", ex.ToString());
                this.RanWithIssues = true;
                this.IssueType = TarmacMessageType.Error;
                this.IssueMessage = ex.ItsRenderExceptionShort();
                return;
            }
        }

        /// <summary>
        /// Follows the same steps as OnUpdateBossac, but the script receives only the quoted file
        /// path; com is not passed on.
        /// </summary>
        private void OnUpdateDfuUtil(DeviceFirmwareResult firmwareResult, byte[] fwData, TalvaToComPortData com)
        {
            // A fixed name in the temp folder, used by all three uploaders. Within this dialog
            // only one update runs at a time, because the buttons are locked during it.
            string fw_file = Path.Combine(Path.GetTempPath(), "FW.bin");
            try
            {
                string cmd_norm = Path.Combine(TarmacDirectories.ApplicationDataDirectory, "upd-bin-ph7.bat");
                // The path is quoted so that a temp path containing spaces stays a single
                // argument.
                string cmdLine = "\"" + fw_file + "\"";

                // For the "RC24 BL" bootloader, each byte goes through EncryptByte in place, which
                // changes the caller's array, and any older FW.bin is deleted first. Other
                // bootloaders get the bytes unchanged.
                if (Encoding.ASCII.GetString(this.DeviceWrapper.Device.HardwareInformation.CopyBootloaderNameToManagedArray()) == "RC24 BL")
                {
                    for (int index = 0; index < fwData.Length; index++)
                    {
                        fwData[index] = EncrypterDecrypter.EncryptByte(fwData[index]);
                    }

                    if (File.Exists(fw_file))
                    {
                        File.Delete(fw_file);
                    }
                    using (FileStream stream = File.Create(fw_file))
                    {
                        stream.Write(fwData, 0, fwData.Length);
                    }

                }
                else
                {
                    // File.Create truncates an existing FW.bin, so no delete is needed on this
                    // branch.
                    using (FileStream stream = File.Create(fw_file))
                    {
                        stream.Write(fwData, 0, fwData.Length);
                    }
                }

                ProcessStartInfo info = new ProcessStartInfo
                {
                    WorkingDirectory = Path.GetDirectoryName(cmd_norm),
                    Arguments = cmdLine,
                    FileName = cmd_norm,
                    CreateNoWindow = true,
                    Verb = "Open",
                    UseShellExecute = false,
                };

                // Blocks until the script exits; a non-zero exit code is reported as an issue.
                this.RunUploader(info);
            }
            finally
            {
                // Runs even when the script or a write throws. If the file exists, it is
                // overwritten with the array after another EncryptByte pass and then deleted.
                if (File.Exists(fw_file))
                {
                    for (int index = 0; index < fwData.Length; index++)
                    {
                        fwData[index] = EncrypterDecrypter.EncryptByte(fwData[index]);
                    }

                    File.WriteAllBytes(fw_file, fwData);
                    File.Delete(fw_file);
                }
            }
        }

        /// <summary>
        /// Runs an uploader script and waits for it to exit; a non-zero exit code, such as a
        /// device that did not accept the image, is recorded as an issue.
        /// </summary>
        private void RunUploader(ProcessStartInfo info)
        {
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    this.RanWithIssues = true;
                    this.IssueType = TarmacMessageType.Error;
                    this.IssueMessage = $"The uploader exited with code {process.ExitCode}.";
                }
            }
        }

        /// <summary>
        /// Passes the COM port and the quoted FW.bin path to a batch script. The script is chosen
        /// from the firmware ID, not from the platform name.
        /// </summary>
        private void OnUpdateBossac(DeviceFirmwareResult firmwareResult, byte[] fwData, TalvaToComPortData com)
        {
            string fw_file = Path.Combine(Path.GetTempPath(), "FW.bin");
            try
            {
                #region Cmd

                string appDataDir = TarmacDirectories.ApplicationDataDirectory;
                // Default script. The firmware ID below can replace it; for example, an ID
                // containing "samd51-NG" selects upx-bin-d51.bat.
                string cmd_norm = Path.Combine(appDataDir, "upx-bin.bat");

                if (firmwareResult.ID.Contains("samd51-NG"))
                {
                    cmd_norm = Path.Combine(appDataDir, "upx-bin-d51.bat");
                }
                else if (firmwareResult.ID.Contains("samd21g-NG"))
                {
                    cmd_norm = Path.Combine(appDataDir, "upx-bin-d21g.bat");
                }

                // The argument string is the port name, a space, then the quoted file path.
                string cmdLine = com.ComPort + " \"" + fw_file + "\"" ;
                #endregion

                // Same bootloader handling as in OnUpdateDfuUtil.
                if (Encoding.ASCII.GetString(this.DeviceWrapper.Device.HardwareInformation.CopyBootloaderNameToManagedArray()) == "RC24 BL")
                {
                    for (int index = 0; index < fwData.Length; index++)
                    {
                        fwData[index] = EncrypterDecrypter.EncryptByte(fwData[index]);
                    }

                    if (File.Exists(fw_file))
                    {
                        File.Delete(fw_file);
                    }
                    using (FileStream stream = File.Create(fw_file))
                    {
                        stream.Write(fwData, 0, fwData.Length);
                    }

                }
                else
                {
                    using (FileStream stream = File.Create(fw_file))
                    {
                        stream.Write(fwData, 0, fwData.Length);
                    }
                }

                ProcessStartInfo info = new ProcessStartInfo
                {
                    WorkingDirectory = Path.GetDirectoryName(cmd_norm),
                    Arguments = cmdLine,
                    FileName = cmd_norm,
                    CreateNoWindow = true,
                    Verb = "Open",
                    UseShellExecute = false,
                };

                this.RunUploader(info);
            }
            finally
            {
                // Same cleanup as in OnUpdateDfuUtil.
                if (File.Exists(fw_file))
                {
                    for (int index = 0; index < fwData.Length; index++)
                    {
                        fwData[index] = EncrypterDecrypter.EncryptByte(fwData[index]);
                    }

                    File.WriteAllBytes(fw_file, fwData);
                    File.Delete(fw_file);
                }
            }
        }
        /// <summary>
        /// Same steps as OnUpdateBossac, except that it always runs up-bin.bat with the port and
        /// the quoted path.
        /// </summary>
        private void OnUpdateAvrDude(DeviceFirmwareResult firmwareResult, byte[] fwData, TalvaToComPortData com)
        {
            string fw_file = Path.Combine(Path.GetTempPath(), "FW.bin");
            try
            {
                #region Cmd

                string appDataDir = TarmacDirectories.ApplicationDataDirectory;
                string cmd_norm = Path.Combine(appDataDir, "up-bin.bat");

                string cmdLine = com.ComPort + " \"" + fw_file + "\"";
                #endregion

                if (Encoding.ASCII.GetString(this.DeviceWrapper.Device.HardwareInformation.CopyBootloaderNameToManagedArray()) == "RC24 BL")
                {
                    for (int index = 0; index < fwData.Length; index++)
                    {
                        fwData[index] = EncrypterDecrypter.EncryptByte(fwData[index]);
                    }

                    if (File.Exists(fw_file))
                    {
                        File.Delete(fw_file);
                    }
                    using (FileStream stream = File.Create(fw_file))
                    {
                        stream.Write(fwData, 0, fwData.Length);
                    }

                }
                else
                {
                    using (FileStream stream = File.Create(fw_file))
                    {
                        stream.Write(fwData, 0, fwData.Length);
                    }
                }

                ProcessStartInfo info = new ProcessStartInfo
                {
                    WorkingDirectory = Path.GetDirectoryName(cmd_norm),
                    Arguments = cmdLine,
                    FileName = cmd_norm,
                    CreateNoWindow = true,
                    Verb = "Open",
                    UseShellExecute = false,
                };

                this.RunUploader(info);
            }
            finally
            {
                // Same cleanup as the other uploaders: re-run EncryptByte over the array,
                // overwrite the file, then delete it.
                if (File.Exists(fw_file))
                {
                    for (int index = 0; index < fwData.Length; index++)
                    {
                        fwData[index] = EncrypterDecrypter.EncryptByte(fwData[index]);
                    }

                    File.WriteAllBytes(fw_file, fwData);
                    File.Delete(fw_file);
                }
            }
        }
    }
}
