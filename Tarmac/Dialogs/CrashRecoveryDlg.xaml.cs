/*
 * Lets the user pick a firmware build and a serial port, downloads the image and flashes it
 * through a per-platform batch script. The constructor fills the port list from the registry and
 * starts an async web-service request that fills the filter combo box. Choosing a filter rebuilds
 * the firmware list from AllFirmwares, and the primary button starts recovery on a thread-pool
 * task. Results come back through RanWithIssues, IssueType and IssueMessage rather than
 * exceptions. PerformingCrashRecovery is set on the UI thread before the task starts and cleared
 * through UIDispatcherQueue afterwards, and both button handlers refuse to close the dialog while
 * it is set.
 */
using ItSoftware.Core.Extensions;

using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Win32;

using TalvaTo.App.Detector;
using TalvaTo.App.Crypt;
using TalvaTo.App.Log;
using TalvaTo.App.Services;
using TalvaTo.App.Services.Firmware;
using TalvaTo.App.Services.Op;
using TalvaTo.App.Services.Payload;
using TalvaTo.Ignition.Code;
using TalvaTo.Tarmac.Code;
using TalvaTo.Tarmac.Code.Settings;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace TalvaTo.Tarmac.Dialogs;

public sealed partial class CrashRecoveryDlg : ContentDialog
{
    /// <summary>
    /// Set true by the primary-button handler before the background task starts. It is reset only
    /// inside the block enqueued on the UI thread, so the close and primary handlers keep
    /// cancelling for the whole run.
    /// </summary>
    private bool PerformingCrashRecovery { get; set; } = false;

    internal DeviceWrapper DeviceWrapper { get; set; }
    /// <summary>
    /// Bound as ItemsSource of listViewFirmwares and rebuilt in place on each filter change, so the
    /// same instance stays bound.
    /// </summary>
    internal ObservableCollection<CrashRecoveryFirmwareItem> RecoveryFirmwareItems { get; } = new();

    /// <summary>
    /// Must be captured on the UI thread; the constructor runs there, and the background task later
    /// uses it to reach the controls.
    /// </summary>
    internal DispatcherQueue UIDispatcherQueue { get; private set; }

    /// <summary>
    /// Written by the primary-button handler and by the background work, and read by the caller
    /// after the dialog closes. Nothing in this class sets RanWithIssues back to false.
    /// </summary>
    internal bool RanWithIssues { get; private set; }
    internal TarmacMessageType IssueType { get; private set; }
    internal string IssueMessage { get; private set; } = string.Empty;
    /// <summary>
    /// Holds every entry returned by the service, with several entries possibly sharing one Name;
    /// the filter combo box shows one item per Name, while the list shows all matches.
    /// </summary>
    internal List<DeviceFirmwareResult> AllFirmwares { get; private set; } = new List<DeviceFirmwareResult>();

    internal CrashRecoveryDlg()
    {
        InitializeComponent();
        UIDispatcherQueue = DispatcherQueue.GetForCurrentThread();
        // Runs synchronously, so the port list is complete before the dialog is shown.
        RetrieveComPorts();
        // Async void: the constructor continues at the first await, and the filter items are added
        // later on the UI thread.
        RetrieveFirmwareFilterItems();

        CloseButtonClick += CrashRecoveryDlg_CloseButtonClick;
    }

    /// <summary>
    /// This is async void and is called from the constructor without awaiting, so the filter items
    /// arrive after the dialog is already built. Exceptions from parsing are logged here and leave
    /// only the "All" entry.
    /// </summary>
    internal async void RetrieveFirmwareFilterItems()
    {
        try
        {
            // Added first so it sits at index 0; its Tag stays null, which
            // comboBoxFilter_SelectionChanged takes as the show-everything case.
            comboBoxFilter.Items.Add(new CrashRecoveryFilterItem() { Name = "All" });

            // Argument1 is the beta setting turned into text by bool.ToString, so "True" or
            // "False".
            StringPayload spRequest = new StringPayload(new TarmacOp()
            {
                Action = TarmacOpAction.RetrieveAllAvailableFirmwares,
                Argument1 = TarmacAppSettings.Settings.EnableBetaSoftware.ToString(),
            }.ToString(), PayloadType.Clean);
            string[] returnPayload = await WSProxy.ExecuteAsync(spRequest.ToPayload(), new string[] { }, new string[] { });

            // On an empty reply only "All" remains and no selection is made, so the firmware list
            // stays empty.
            if (returnPayload == null || returnPayload.Length == 0)
            {
                return;
            }

            // The first returned string is unwrapped as a Payload, and its Content is parsed as
            // XML.
            StringPayload payload = new StringPayload(returnPayload[0], PayloadType.Payload);
            XDocument xdoc = XDocument.Parse(payload.Content);

            AllFirmwares.Clear();

            // Each child element of the root becomes one DeviceFirmwareResult built from that
            // element's XML text.
            xdoc.Root.Elements().ItsForEach(x =>
            {
                DeviceFirmwareResult fw = new DeviceFirmwareResult(x.ToString());
                AllFirmwares.Add(fw);
            });

            // DistinctBy keeps the first entry for each Name. For example, three entries named
            // "TalvaTo X" give one filter item tagged with the first of them; filtering later
            // matches on Name, so all three still appear in the list.
            AllFirmwares.DistinctBy(fw => fw.Name).ToList().ItsForEach(fw =>
            {
                // Removes "TalvaTo" wherever it occurs and trims, so "TalvaTo Foo" is shown as
                // "Foo".
                comboBoxFilter.Items.Add(new CrashRecoveryFilterItem() { Name = fw.Name.Replace("TalvaTo", "").Trim(), Description = fw.Description, Tag = fw });

            });

            // Setting the index raises SelectionChanged, which fills the firmware list with every
            // entry.
            comboBoxFilter.SelectedIndex = 0;
        }
        catch (Exception ex)
        {
            // Items added before the failure stay in the combo box.
            TalvaToLog.ApplicationLog?.LogError("[CrashRecoveryDlg].RetrieveFirmwareFilterItems", ex.ItsRenderException());
        }
    }

    internal void RetrieveComPorts()
    {
        var items = comboBoxComPort.Items;
        // Tag 0 marks autodetect; the primary handler leaves comData null for it.
        items.Add(new ComboBoxItem() { Content = "Autodetect", Tag = 0 });

        try
        {
            // In the SERIALCOMM key each value name identifies a device and its data is the port
            // name. A missing key leaves only "Autodetect".
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey("HARDWARE\\DEVICEMAP\\SERIALCOMM"))
            {
                if (key == null)
                {
                    TalvaToLog.ApplicationLog?.LogOther("[CrashRecoveryDlg].RetrieveComPorts", "HARDWARE\\DEVICEMAP\\SERIALCOMM was null.");
                    return;
                }

                // Sorting is by value name, not by port, so ports appear in the order of their
                // device names.
                var valueNames = key.GetValueNames().ToList().OrderBy(s => s);
                var ports = valueNames.Distinct();
                int i = 1;

                List<object> addedPorts = new List<object>();

                foreach (var item in ports)
                {
                    var port = key.GetValue(item);

                    // Two value names can map to the same port; List.Contains uses Equals, so
                    // equal strings are caught and the port is listed once.
                    if (addedPorts.Contains(port))
                    {
                        continue;
                    }

                    addedPorts.Add(port);

                    // Tags count up from 1, so a real port never collides with the autodetect Tag
                    // 0.
                    items.Add(new ComboBoxItem() { Content = $"{port}", Tag = i++ });
                }
            }
        }
        catch (Exception ex)
        {
            // Ports added before the exception remain selectable.
            TalvaToLog.ApplicationLog?.LogError("[CrashRecoveryDlg].RetrieveComPorts", ex.ItsRenderException());
        }
    }

    private void CrashRecoveryDlg_CloseButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // Cancelling keeps the dialog open until the background task clears the flag and calls
        // Hide.
        if (PerformingCrashRecovery)
        {
            args.Cancel = true;
            return;
        }
    }

    private void ContentDialog_PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        if (PerformingCrashRecovery)
        {
            args.Cancel = true;
            return;
        }

        // No selection simply keeps the dialog open and records no issue.
        if (listViewFirmwares.SelectedItem == null)
        {
            args.Cancel = true;
            return;
        }

        var selectedFw = listViewFirmwares.SelectedItem as CrashRecoveryFirmwareItem;

        // These two type checks record an issue but leave args.Cancel false, so the dialog closes
        // and the caller sees RanWithIssues.
        if (selectedFw == null)
        {
            RanWithIssues = true;
            IssueType = TarmacMessageType.Error;
            IssueMessage = "SelectedItem was not of type CrashRecoveryFirmwareItem.";
            return;
        }

        if (selectedFw.Tag is not DeviceFirmwareResult firmwareResult)
        {
            RanWithIssues = true;
            IssueType = TarmacMessageType.Error;
            IssueMessage = "DeviceFirmwareResult was null.";
            return;
        }

        // change UI into "working"
        IsPrimaryButtonEnabled = false;
        IsSecondaryButtonEnabled = false;
        comboBoxComPort.IsEnabled = false;
        comboBoxFilter.IsEnabled = false;
        listViewFirmwares.IsEnabled = false;
        checkBoxSecureCrashRecovery.IsEnabled = false;

        PerformingCrashRecovery = true;
        progressBarCrashRecovery.IsEnabled = true;
        progressBarCrashRecovery.Visibility = Microsoft.UI.Xaml.Visibility.Visible;

        // IsChecked is a nullable bool; an indeterminate state is treated as unchecked.
        bool secureCrashRecovery = checkBoxSecureCrashRecovery.IsChecked ?? false;

        TalvaToComPortData comData = null;
        var cbi = comboBoxComPort.SelectedItem as ComboBoxItem;

        // The cast unboxes the int Tag set in RetrieveComPorts. A manual choice copies the port
        // text, such as "COM3", into both Name and ComPort.
        if (cbi != null && (int)cbi.Tag != 0)
        {
            comData = new TalvaToComPortData() { Name = cbi.Content as string, ComPort = cbi.Content as string };
        }

        // Not awaited: the handler returns at once, and completion is signalled only through the
        // dispatcher block.
        Task.Run(() =>
        {
            // PerformCrashRecovery catches its own exceptions, so control always reaches the
            // enqueue that restores the UI.
            PerformCrashRecovery(firmwareResult, secureCrashRecovery, comData);

            // UI controls may only be touched on the thread that created them. UIDispatcherQueue was
            // captured in the constructor for this reason.
            UIDispatcherQueue.TryEnqueue(() =>
            {
                //change UI into "not working"
                comboBoxComPort.IsEnabled = true;
                comboBoxFilter.IsEnabled = true;
                listViewFirmwares.IsEnabled = true;
                checkBoxSecureCrashRecovery.IsEnabled = true;

                progressBarCrashRecovery.IsEnabled = false;
                progressBarCrashRecovery.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;

                IsPrimaryButtonEnabled = true;
                IsSecondaryButtonEnabled = true;

                // Cleared before Hide, because the close path is blocked while the flag is true.
                PerformingCrashRecovery = false;
                //should be safe to close now. Only when we have selected firmware.
                Hide();
            });
        });

        // Keeps the dialog open during the run; it is closed later by Hide on the UI thread.
        args.Cancel = true;
    }

    private void comboBoxFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var cb = sender as ComboBox;

        if (cb == null)
        {
            return;
        }

        var selected = cb.SelectedItem as CrashRecoveryFilterItem;

        if (selected == null)
        {
            return;
        }

        // A null Tag means the "All" item.
        if (selected.Tag is not DeviceFirmwareResult selectedFirmware)
        {
            RecoveryFirmwareItems.Clear();

            // "All"
            AllFirmwares.ItsForEach(fw =>
            {
                RecoveryFirmwareItems.Add(new CrashRecoveryFirmwareItem()
                {
                    CrashRecoveryName = fw.Name.Replace("TalvaTo", "").Trim(),
                    IsBetaName = fw.IsBetaName,
                    CrashRecoveryAdditionalInformation = fw.CrashRecoveryAdditionalInformation,
                    Tag = fw
                });
            });

            listViewFirmwares.ItemsSource = RecoveryFirmwareItems;
            return;
        }

        RecoveryFirmwareItems.Clear();

        // Matches on the full Name, so every version sharing the filter item's Name is listed.
        AllFirmwares.Where(fw => fw.Name == selectedFirmware.Name).ItsForEach(fw =>
        {
            RecoveryFirmwareItems.Add(new CrashRecoveryFirmwareItem()
            {
                CrashRecoveryName = fw.Name.Replace("TalvaTo", "").Trim(),
                IsBetaName = fw.IsBetaName,
                CrashRecoveryAdditionalInformation = fw.CrashRecoveryAdditionalInformation,
                Tag = fw
            });
        });

        listViewFirmwares.ItemsSource = RecoveryFirmwareItems;
    }

    /// <summary>
    /// Runs on a thread-pool thread; it touches no controls and reports only through the issue
    /// properties.
    /// </summary>
    private void PerformCrashRecovery(DeviceFirmwareResult firmwareResult, bool secureCrashRecovery, TalvaToComPortData comData)
    {
        try
        {
            byte[] fwData = DeviceFirmwareResult.DownloadFirmware(firmwareResult);

            if (fwData == null || fwData.Length == 0)
            {
                RanWithIssues = true;
                IssueType = TarmacMessageType.Error;
                IssueMessage = "Was not able to download firmware.";
                return;
            }

            // A null comData means autodetect: the detector waits for a device to attach again and
            // returns its port, or null.
            if (comData == null)
            {
                comData = TalvaToDetector.DetectComNameOnReAttach(10000);
            }
            else
            {
                // With a hand-picked port, waits 5 seconds before flashing.
                System.Threading.Thread.Sleep(5000);
            }

            if (comData == null)
            {
                RanWithIssues = true;
                IssueType = TarmacMessageType.Error;
                IssueMessage = "Did not detect any attached TalvaTo devices.";
                return;
            }

            // Matching is by substring of ID, checked in this order. Because Contains is used, an
            // ID containing "sam3x8e-NG" is already caught by "sam3x8e", and "atmega32u4-NG" by
            // "atmega32u4". For example, an ID containing "samd51-NG" goes to OnUpdateBossac.
            if (firmwareResult.ID.Contains("sam3x8e") || firmwareResult.ID.Contains("sam3x8e-NG") || firmwareResult.ID.Contains("samd51-NG") || firmwareResult.ID.Contains("samd21g-NG"))
            {
                OnUpdateBossac(firmwareResult, fwData, secureCrashRecovery, comData);
                return;
            }

            if (firmwareResult.ID.Contains("atmega32u4") || firmwareResult.ID.Contains("atmega32u4-NG"))
            {
                OnUpdateAvrDude(firmwareResult, fwData, secureCrashRecovery, comData);
                return;
            }

            if (firmwareResult.ID.Contains("portentaH7-NG"))
            {
                OnUpdateDfuUtil(firmwareResult, fwData, secureCrashRecovery, comData);
                return;
            }

            // Reached only when no substring matched, so nothing was flashed.
            RanWithIssues = true;
            IssueType = TarmacMessageType.Error;
            IssueMessage = "Did not detect a known platform from selected firmware.";
        }
        catch (Exception ex)
        {
            // The log receives the full exception text, while the user-facing message uses the
            // rendered form.
            TalvaToLog.ApplicationLog?.LogError("CrashRecoveryDlgWindow.PerformUpdateProc", ex.ToString());
            RanWithIssues = true;
            IssueType = TarmacMessageType.Error;
            IssueMessage = ex.ItsRenderException();
        }
    }

    /// <summary>
    /// Runs an uploader script and waits for it to exit; a non-zero exit code, such as a device
    /// that did not accept the image, is recorded as an issue.
    /// </summary>
    private void RunUploader(ProcessStartInfo info)
    {
        using (Process process = Process.Start(info))
        {
            process.WaitForExit();
            // Exit code 0 counts as success; for example, code 1 yields "The uploader exited with
            // code 1."
            if (process.ExitCode != 0)
            {
                RanWithIssues = true;
                IssueType = TarmacMessageType.Error;
                IssueMessage = $"The uploader exited with code {process.ExitCode}.";
            }
        }
    }

    private void OnUpdateDfuUtil(DeviceFirmwareResult firmwareResult, byte[] fwData, bool secureCrashRecovery, TalvaToComPortData com)
    {
        // write firmware into firmwareFile
        string firmwareFile = Path.Combine(Path.GetTempPath(), $"FW-{Guid.NewGuid():N}.bin");

        // The finally block handles the temporary file even when writing or uploading throws.
        try
        {
            string progFile = Path.Combine(TarmacDirectories.ApplicationDataDirectory, "upd-bin-ph7.bat");

            //if encrypted..
            if (secureCrashRecovery)
            {
                //apply extra send security
                for (int i = 0; i < fwData.Length; i++)
                {
                    // The array is changed in place and the same array is used again in the
                    // finally block.
                    fwData[i] = EncrypterDecrypter.EncryptByte(fwData[i]);
                }

                if (File.Exists(firmwareFile))
                {
                    File.Delete(firmwareFile);
                }

                using (FileStream fs = File.Create(firmwareFile))
                {
                    fs.Write(fwData, 0, fwData.Length);
                }
            }
            else
            {
                using (FileStream fs = File.Create(firmwareFile))
                {
                    fs.Write(fwData, 0, fwData.Length);
                }
            }

            // Only the quoted file path is passed; unlike the other two scripts, this one gets no
            // port.
            string args = $"\"{firmwareFile}\"";

            //wait for exit so we can decrypt...
            RunUploader(new ProcessStartInfo()
            {
                WorkingDirectory = Path.GetDirectoryName(progFile),
                Arguments = args,
                FileName = progFile,
                CreateNoWindow = true,
                Verb = "Open",
                UseShellExecute = false

            });
        }
        finally
        {
            // The bytes are transformed again with EncryptByte, written over the file's contents,
            // and only then is the file deleted. RunUploader has already returned by this point,
            // so the script is no longer running.
            if (File.Exists(firmwareFile))
            {
                for (int i = 0; i < fwData.Length; i++)
                {
                    fwData[i] = EncrypterDecrypter.EncryptByte(fwData[i]);
                }

                //overwrite encrypted data...
                File.WriteAllBytes(firmwareFile, fwData);

                File.Delete(firmwareFile);
            }
        }
    }

    private void OnUpdateBossac(DeviceFirmwareResult firmwareResult, byte[] fwData, bool secureCrashRecovery, TalvaToComPortData com)
    {
        //write firmware into a uniquely named .bin file
        string firmwareFile = Path.Combine(Path.GetTempPath(), $"FW-{Guid.NewGuid():N}.bin");

        try
        {
            // The default script serves IDs matching "sam3x8e"; the two branches below replace it
            // for the other platforms routed here.
            string progFile = Path.Combine(TarmacDirectories.ApplicationDataDirectory, "upx-bin.bat");

            //select appropriate script...
            if (firmwareResult.ID.Contains("samd51-NG"))
            {
                // "samd51-NG" is tested before "samd21g-NG", so an ID containing both gets the d51
                // script.
                progFile = Path.Combine(TarmacDirectories.ApplicationDataDirectory, "upx-bin-d51.bat");
            }
            else if (firmwareResult.ID.Contains("samd21g-NG"))
            {
                progFile = Path.Combine(TarmacDirectories.ApplicationDataDirectory, "upx-bin-d21g.bat");
            }

            //if encrypted..
            if (secureCrashRecovery)
            {
                //apply extra send security
                for (int i = 0; i < fwData.Length; i++)
                {
                    fwData[i] = EncrypterDecrypter.EncryptByte(fwData[i]);
                }

                if (File.Exists(firmwareFile))
                {
                    File.Delete(firmwareFile);
                }

                using (FileStream fs = File.Create(firmwareFile))
                {
                    fs.Write(fwData, 0, fwData.Length);
                }
            }
            else
            {
                using (FileStream fs = File.Create(firmwareFile))
                {
                    fs.Write(fwData, 0, fwData.Length);
                }
            }

            // Port first, then the quoted path, for example COM3 "C:\Temp\FW-<guid>.bin"; quoting
            // keeps a temp path with spaces as one argument.
            string args = com.ComPort + " \"" + firmwareFile + "\"";

            //wait for exit so we can decrypt...
            RunUploader(new ProcessStartInfo()
            {
                WorkingDirectory = Path.GetDirectoryName(progFile),
                Arguments = args,
                FileName = progFile,
                CreateNoWindow = true,
                Verb = "Open",
                UseShellExecute = false

            });
        }
        finally
        {
            // Same cleanup as in OnUpdateDfuUtil: transform, overwrite, then delete.
            if (File.Exists(firmwareFile))
            {
                for (int i = 0; i < fwData.Length; i++)
                {
                    fwData[i] = EncrypterDecrypter.EncryptByte(fwData[i]);
                }

                //overwrite encrypted data...
                File.WriteAllBytes(firmwareFile, fwData);

                File.Delete(firmwareFile);
            }
        }
    }

    private void OnUpdateAvrDude(DeviceFirmwareResult firmwareResult, byte[] fwData, bool secureCrashRecovery, TalvaToComPortData com)
    {
        //write firmware into a uniquely named .bin file
        string firmwareFile = Path.Combine(Path.GetTempPath(), $"FW-{Guid.NewGuid():N}.bin");

        try
        {
            // Single script for all IDs matching "atmega32u4".
            string progFile = Path.Combine(TarmacDirectories.ApplicationDataDirectory, "up-bin.bat");

            //if encrypted..
            if (secureCrashRecovery)
            {
                //apply extra send security
                for (int i = 0; i < fwData.Length; i++)
                {
                    fwData[i] = EncrypterDecrypter.EncryptByte(fwData[i]);
                }

                if (File.Exists(firmwareFile))
                {
                    File.Delete(firmwareFile);
                }

                using (FileStream fs = File.Create(firmwareFile))
                {
                    fs.Write(fwData, 0, fwData.Length);
                }
            }
            else
            {
                using (FileStream fs = File.Create(firmwareFile))
                {
                    fs.Write(fwData, 0, fwData.Length);
                }
            }

            // Same argument layout as OnUpdateBossac: port, then the quoted file path.
            string args = com.ComPort + " \"" + firmwareFile + "\"";

            //wait for exit so we can decrypt...
            RunUploader(new ProcessStartInfo()
            {
                WorkingDirectory = Path.GetDirectoryName(progFile),
                Arguments = args,
                FileName = progFile,
                CreateNoWindow = true,
                Verb = "Open",
                UseShellExecute = false

            });
        }
        finally
        {
            // The file is overwritten with re-transformed bytes before deletion, as in the other
            // two upload methods.
            if (File.Exists(firmwareFile))
            {
                for (int i = 0; i < fwData.Length; i++)
                {
                    fwData[i] = EncrypterDecrypter.EncryptByte(fwData[i]);
                }

                //overwrite encrypted data...
                File.WriteAllBytes(firmwareFile, fwData);

                File.Delete(firmwareFile);
            }
        }
    }
}
