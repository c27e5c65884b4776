/*
 * Gives loaded plug-ins controlled access to the main window's view model: device and sensor
 * queries, direct HID report reads and writes, and the color and font scheme. AddPlugIn
 * initializes a plug-in and records the abilities it declares. Each call to UpdatePlugIns then
 * lets every authorized plug-in refresh itself and writes its extra text lines into the device and
 * sensor wrappers. Color setters write only ViewModel.ColorScheme. FinishedUpdatingColors copies
 * that scheme into every wrapper and sets ExecuteColorUpdate, which UpdatePlugIns reads for
 * property-change notifications and clears at the end of the call. Most query methods catch any
 * exception, log it and return a placeholder such as "?", -1, 0 or false instead of throwing back
 * into the plug-in.
 */
using ItSoftware.Core.Extensions;
using Microsoft.UI.Xaml;
using TalvaTo.App.HID;
using Reports = TalvaTo.App.HID.Reports;
using TalvaTo.App.Log;
using TalvaTo.Tarmac.Code;
using TalvaTo.Tarmac.PlugIns;
using TalvaTo.Tarmac.ViewModel;
using System;
using System.Collections.Generic;
using Windows.UI;

namespace TalvaTo.Tarmac.PlugIn;

/// <summary>
/// Implements ITarmacHostInterface over one MainWindowViewModel. In every method, controllerIndex
/// is a zero-based position in ViewModel.Devices and sensorIndex is a zero-based position in that
/// device's Sensors collection, so plug-ins address hardware by position rather than by identity.
/// </summary>
internal class PlugInHost : ITarmacHostInterface
{
    /// <summary>
    /// Registered plug-ins with the abilities each reported at initialization. Entries keep the
    /// order of the AddPlugIn calls, which is also the order UpdatePlugIns visits them in. Nothing
    /// checks for a plug-in being added twice.
    /// </summary>
    internal List<PlugInData> PlugIns { get; private set; } = [];

    /// <summary>
    /// Single source for devices, sensors, the color scheme and the window. Every index-based
    /// method reads it at call time, so plug-ins see whatever device list is current.
    /// </summary>
    internal MainWindowViewModel ViewModel { get; set; }

    /// <summary>
    /// One-shot flag set by FinishedUpdatingColors and cleared at the end of UpdatePlugIns. While
    /// it is true, UpdatePlugIns raises property-change notifications for the color properties of
    /// each wrapper it visits.
    /// </summary>
    internal bool ExecuteColorUpdate { get; set; } = false;

    internal PlugInHost(MainWindowViewModel viewModel)
    {
        ViewModel = viewModel;
    }

    /// <summary>
    /// OnTarmacInitialize runs before the plug-in is stored and receives this host, so the plug-in
    /// can already call host methods while initializing. If it throws, the exception reaches the
    /// caller and the plug-in is not added. The returned ability flags are captured once and never
    /// re-read.
    /// </summary>
    internal void AddPlugIn(ITarmacPlugInInterface plugIn, string plugInPath)
    {
        TarmacPlugInAbility plugInFeatures = plugIn.OnTarmacInitialize(this, plugInPath);
        PlugIns.Add(new PlugInData() { PlugIn = plugIn, Ability = plugInFeatures });
    }

    /// <summary>
    /// Walks the plug-ins in registration order. For each plug-in that both wants update calls and
    /// is authorized, it calls UpdatePlugIn and then, if the plug-in shows controller text, walks
    /// every device and optionally every sensor, filling the ExtraString fields from the plug-in.
    /// When several plug-ins show text, the last one processed overwrites the strings set by
    /// earlier ones.
    /// </summary>
    internal void UpdatePlugIns()
    {
        foreach (var plugInEntry in PlugIns)
        {
            // The && short-circuits, so GetIsAuthorized is only called for plug-ins that asked for
            // update calls.
            if (plugInEntry.Ability.ReceiveUpdateCalls && plugInEntry.PlugIn.GetIsAuthorized())
            {
                try
                {
                    plugInEntry.PlugIn.UpdatePlugIn();
                }
                catch (Exception err)
                {
                    TalvaToLog.ApplicationLog?.LogError($"[PlugInHost].UpdatePlugIns | Failed to update plug-in.", err.ItsRenderExceptionShort());
                    // A throwing UpdatePlugIn skips only that plug-in's text refresh for this
                    // pass. Its wrappers keep their previous strings, and the remaining plug-ins
                    // are still processed.
                    continue;
                }

                if (plugInEntry.Ability.ShowControllerExtraTextLines)
                {
                    // Counts positions in ViewModel.Devices, so the index passed to the plug-in
                    // matches the controllerIndex that the host getters accept. For example, the
                    // third device is queried with 0, 1, 2 → 2.
                    int controllerIndex = 0;
                    foreach (DeviceWrapper device in ViewModel.Devices)
                    {
                        // The flag is cleared only after all plug-ins have run. With two eligible
                        // plug-ins, each device therefore receives these notifications twice in
                        // the same pass.
                        if (ExecuteColorUpdate)
                        {
                            device.NotifyPropertyChanged(nameof(DeviceWrapper.HeaderBgColor));
                            device.NotifyPropertyChanged(nameof(DeviceWrapper.HeaderTextColor));
                            device.NotifyPropertyChanged(nameof(DeviceWrapper.HeaderFrameColor));
                            device.NotifyPropertyChanged(nameof(DeviceWrapper.BodyBgColor));
                            device.NotifyPropertyChanged(nameof(DeviceWrapper.BodyTextColor));
                            device.NotifyPropertyChanged(nameof(DeviceWrapper.BodyExtraTextColor));
                            device.NotifyPropertyChanged(nameof(DeviceWrapper.BodyStatusTextColor));
                            device.NotifyPropertyChanged(nameof(DeviceWrapper.ValueBarBgColor));
                            device.NotifyPropertyChanged(nameof(DeviceWrapper.ValueBarFgColor));
                        }

                        // GetIsEnabled is asked again for each device. When it returns false, the
                        // existing ExtraString1 and ExtraString2 values are left in place and only
                        // hidden.
                        if (plugInEntry.PlugIn.GetIsEnabled())
                        {
                            device.ExtraStringVisibility = Visibility.Visible;
                            device.ExtraString1 = plugInEntry.PlugIn.GetControllerExtraTextLine1(controllerIndex);
                            device.ExtraString2 = plugInEntry.PlugIn.GetControllerExtraTextLine2(controllerIndex);
                        }
                        else
                        {
                            device.ExtraStringVisibility = Visibility.Collapsed;
                        }

                        // This check sits inside the controller-text branch, so sensor text lines
                        // appear only for plug-ins that declare both ShowControllerExtraTextLines
                        // and ShowSensorExtraTextLines.
                        if (plugInEntry.Ability.ShowSensorExtraTextLines)
                        {
                            // Restarts at 0 for each device, so sensorIndex is the position within
                            // that device's Sensors. For example, the second sensor of the first
                            // device is queried as (0, 1).
                            int sensorIndex = 0;
                            foreach (DeviceSensorWrapper sensor in device.Sensors)
                            {
                                if (ExecuteColorUpdate)
                                {
                                    sensor.NotifyPropertyChanged(nameof(DeviceSensorWrapper.HeaderBgColor));
                                    sensor.NotifyPropertyChanged(nameof(DeviceSensorWrapper.HeaderTextColor));
                                    sensor.NotifyPropertyChanged(nameof(DeviceSensorWrapper.HeaderFrameColor));
                                    sensor.NotifyPropertyChanged(nameof(DeviceSensorWrapper.BodyBgColor));
                                    sensor.NotifyPropertyChanged(nameof(DeviceSensorWrapper.BodyTextColor));
                                    sensor.NotifyPropertyChanged(nameof(DeviceSensorWrapper.BodyExtraTextColor));
                                    sensor.NotifyPropertyChanged(nameof(DeviceSensorWrapper.BodyStatusTextColor));
                                    sensor.NotifyPropertyChanged(nameof(DeviceSensorWrapper.ValueBarBgColor));
                                    sensor.NotifyPropertyChanged(nameof(DeviceSensorWrapper.ValueBarFgColor));
                                }

                                if (plugInEntry.PlugIn.GetIsEnabled())
                                {
                                    sensor.ExtraStringVisibility = Visibility.Visible;
                                    sensor.ExtraString1 = plugInEntry.PlugIn.GetSensorExtraTextLine1(controllerIndex, sensorIndex);
                                    sensor.ExtraString2 = plugInEntry.PlugIn.GetSensorExtraTextLine2(controllerIndex, sensorIndex);
                                    sensor.ExtraString3 = plugInEntry.PlugIn.GetSensorExtraTextLine3(controllerIndex, sensorIndex);
                                    sensor.ExtraString4 = plugInEntry.PlugIn.GetSensorExtraTextLine4(controllerIndex, sensorIndex);
                                }
                                else
                                {
                                    sensor.ExtraStringVisibility = Visibility.Collapsed;
                                }

                                // Incremented for every sensor, including disabled ones, so
                                // indices stay aligned with device.Sensors.
                                sensorIndex++;
                            }
                        }

                        // Incremented for every device whether or not the plug-in is enabled,
                        // keeping controllerIndex aligned with ViewModel.Devices.
                        controllerIndex++;
                    }
                }
            }
        }

        // Cleared unconditionally, even when no plug-in qualified to raise notifications. The
        // color notifications can therefore only happen during the first UpdatePlugIns call after
        // FinishedUpdatingColors.
        ExecuteColorUpdate = false;
    }

    /// <summary>
    /// Returns IsAbsEnabled only when ABS is active for the sensor; an inactive sensor reports
    /// false regardless of its stored setting. Any exception while reading, for example from an
    /// index outside the collections, is logged and also yields false.
    /// </summary>
    public bool GetABSState(int controllerIndex, int sensorIndex)
    {
        try
        {
            if (ViewModel.Devices[controllerIndex].Sensors[sensorIndex].IsAbsEnabledActive)
                return ViewModel.Devices[controllerIndex].Sensors[sensorIndex].IsAbsEnabled;
        }
        catch (Exception err)
        {
            TalvaToLog.ApplicationLog?.LogError($"[PlugInHost].GetABSState.", err.ItsRenderExceptionShort());
        }

        return false;
    }

    /// <summary>
    /// Reports whether the ABS setting applies to this sensor at all. Callers can use it to tell
    /// "inactive" apart from "active but off", since GetABSState returns false for both.
    /// </summary>
    public bool GetABSActiveState(int controllerIndex, int sensorIndex)
    {
        try
        {
            return ViewModel.Devices[controllerIndex].Sensors[sensorIndex].IsAbsEnabledActive;
        }
        catch (Exception err)
        {
            TalvaToLog.ApplicationLog?.LogError($"[PlugInHost].GetABSActiveState.", err.ItsRenderExceptionShort());
        }

        return false;
    }

    /// <summary>
    /// Unlike the other getters, this has no try/catch. Valid controllerIndex values for every
    /// other method run from 0 to this count minus one.
    /// </summary>
    public int GetControllerCount()
    {
        return ViewModel.Devices.Count;
    }

    /// <summary>
    /// Returns the device's ProductNameWithBeta value. Any failure, such as a bad index, is logged
    /// and "?" is returned.
    /// </summary>
    public string GetControllerFirmwareName(int controllerIndex)
    {
        try
        {
            return ViewModel.Devices[controllerIndex].Device.ProductNameWithBeta;
        }
        catch (Exception err)
        {
            TalvaToLog.ApplicationLog?.LogError($"[PlugInHost].GetControllerFirmwareName.", err.ItsRenderExceptionShort());
        }

        return "?";
    }

    /// <summary>
    /// Returns -1 when the device or its bit depth cannot be read, so callers should test for -1
    /// before using the value.
    /// </summary>
    public int GetControllerInBitDepth(int controllerIndex)
    {
        try
        {
            return ViewModel.Devices[controllerIndex].Device.BitDepth;
        }
        catch (Exception err)
        {
            TalvaToLog.ApplicationLog?.LogError($"[PlugInHost].GetControllerInBitDepth.", err.ItsRenderExceptionShort());
        }

        return -1;
    }

    /// <summary>
    /// Returns the same Device.Model value as GetModel.
    /// </summary>
    public string GetControllerName(int controllerIndex)
    {
        try
        {
            return ViewModel.Devices[controllerIndex].Device.Model;
        }
        catch (Exception err)
        {
            TalvaToLog.ApplicationLog?.LogError($"[PlugInHost].GetControllerName.", err.ItsRenderExceptionShort());
        }

        return "?";
    }

    /// <summary>
    /// Output-side counterpart of GetControllerInBitDepth. It also returns -1 on any failure.
    /// </summary>
    public int GetControllerOutBitDepth(int controllerIndex)
    {
        try
        {
            return ViewModel.Devices[controllerIndex].Device.BitDepthOutput;
        }
        catch (Exception err)
        {
            TalvaToLog.ApplicationLog?.LogError($"[PlugInHost].GetControllerOutBitDepth.", err.ItsRenderExceptionShort());
        }

        return -1;
    }

    /// <summary>
    /// Returns the same Device.Serial value as GetSerial.
    /// </summary>
    public string GetControllerSerial(int controllerIndex)
    {
        try
        {
            return ViewModel.Devices[controllerIndex].Device.Serial;
        }
        catch (Exception err)
        {
            TalvaToLog.ApplicationLog?.LogError($"[PlugInHost].GetControllerSerial.", err.ItsRenderExceptionShort());
        }

        return "?";
    }

    /// <summary>
    /// The DeviceType enum is cast to its integer value; 0 is returned after a logged failure.
    /// </summary>
    public int GetControllerType(int controllerIndex)
    {
        try
        {
            return (int)ViewModel.Devices[controllerIndex].Device.DeviceType;
        }
        catch (Exception err)
        {
            TalvaToLog.ApplicationLog?.LogError($"[PlugInHost].GetControllerType.", err.ItsRenderExceptionShort());
        }

        return 0;
    }

    /// <summary>
    /// Elapsed time since the device's UpSince value, measured against DateTime.Now. For example,
    /// UpSince 10:00:00 read at 10:05:30 gives 5 minutes 30 seconds. A failure yields
    /// TimeSpan.Zero.
    /// </summary>
    public TimeSpan GetControllerUpTime(int controllerIndex)
    {
        try
        {
            return DateTime.Now - ViewModel.Devices[controllerIndex].Device.UpSince;
        }
        catch (Exception err)
        {
            TalvaToLog.ApplicationLog?.LogError($"[PlugInHost].GetControllerUpTime.", err.ItsRenderExceptionShort());
        }

        return TimeSpan.Zero;
    }

    /// <summary>
    /// Same gating as GetABSState: IsMuted is returned only when mute is active for the sensor,
    /// otherwise false.
    /// </summary>
    public bool GetMuteState(int controllerIndex, int sensorIndex)
    {
        try
        {
            if (ViewModel.Devices[controllerIndex].Sensors[sensorIndex].IsMuteActive)
                return ViewModel.Devices[controllerIndex].Sensors[sensorIndex].IsMuted;
        }
        catch (Exception err)
        {
            TalvaToLog.ApplicationLog?.LogError($"[PlugInHost].GetMuteState.", err.ItsRenderExceptionShort());
        }

        return false;
    }

    public bool GetMuteActiveState(int controllerIndex, int sensorIndex)
    {
        try
        {
            return ViewModel.Devices[controllerIndex].Sensors[sensorIndex].IsMuteActive;
        }
        catch (Exception err)
        {
            TalvaToLog.ApplicationLog?.LogError($"[PlugInHost].GetMuteActiveState.", err.ItsRenderExceptionShort());
        }

        return false;
    }

    /// <summary>
    /// Reads MaxCalibratedValue from the underlying sensor object; 0 after a logged failure. The
    /// same 0 placeholder is used by the minimum getter below, so a failed read cannot be told
    /// apart from a real 0.
    /// </summary>
    public int GetSensorCalibrationMaxValue(int controllerIndex, int sensorIndex)
    {
        try
        {
            return ViewModel.Devices[controllerIndex].Sensors[sensorIndex].Sensor.MaxCalibratedValue;
        }
        catch (Exception err)
        {
            TalvaToLog.ApplicationLog?.LogError($"[PlugInHost].GetSensorCalibrationMaxValue.", err.ItsRenderExceptionShort());
        }

        return 0;
    }

    public int GetSensorCalibrationMinValue(int controllerIndex, int sensorIndex)
    {
        try
        {
            return ViewModel.Devices[controllerIndex].Sensors[sensorIndex].Sensor.MinCalibratedValue;
        }
        catch (Exception err)
        {
            TalvaToLog.ApplicationLog?.LogError($"[PlugInHost].GetSensorCalibrationMinValue.", err.ItsRenderExceptionShort());
        }

        return 0;
    }

    /// <summary>
    /// Returns 0 both for a device with no sensors and for a bad controllerIndex, after logging the
    /// latter.
    /// </summary>
    public int GetSensorCount(int controllerIndex)
    {
        try
        {
            return ViewModel.Devices[controllerIndex].Sensors.Count;
        }
        catch (Exception err)
        {
            TalvaToLog.ApplicationLog?.LogError($"[PlugInHost].GetSensorCount.", err.ItsRenderExceptionShort());
        }

        return 0;
    }

    /// <summary>
    /// Reads a live value straight from the hardware instead of the wrapper. It opens the device
    /// path, fetches the usage-values input report into a 64-byte buffer, reinterprets the buffer
    /// as the report struct, and picks the field for the sensor. It returns 0 when the device
    /// cannot be opened, the report cannot be read, or sensorIndex is outside 0 to 6.
    /// </summary>
    public int GetSensorCurrentValue(int controllerIndex, int sensorIndex)
    {
        int returnValue = 0;
        IntPtr handle = IntPtr.Zero;
        try
        {
            // A new handle is opened on every call. The finally block closes it on every path,
            // including the early returns inside the try.
            handle = TalvaToHID.OpenDeviceObject(ViewModel.Devices[controllerIndex].Device.DevicePath);
            if (handle == IntPtr.Zero)
                return 0;

            Reports.GetRuntimeInformationUsageValuesReport usageReport;

            // The struct is read directly from the start of this buffer, so the report struct must
            // not be larger than 64 bytes.
            byte[] buffer = new byte[64];
            // The first byte of the buffer selects which input report HidD_GetInputReport fetches.
            buffer[0] = TalvaToHID.REPORT_ID_USAGE_VALUES;

            if (!HIDInterop.HidD_GetInputReport(handle, buffer, buffer.Length))
                return 0;

            unsafe
            {
                fixed (byte* pBuf = buffer)
                {
                    // Copies the buffer bytes into the struct by pointer cast while the array is
                    // pinned by fixed. The struct's field layout must therefore match the report's
                    // byte layout.
                    usageReport = *(Reports.GetRuntimeInformationUsageValuesReport*)pBuf;
                }
            }

            // Maps the zero-based sensorIndex onto the one-based field names. For example,
            // sensorIndex 2 → case 3 → UsageValue3. Any other index leaves returnValue at 0.
            switch (sensorIndex + 1)
            {
                case 1:
                    // If a usage value does not fit in an int, Convert.ToInt32 throws; the catch
                    // logs it and the method returns 0.
                    returnValue = Convert.ToInt32(usageReport.UsageValue1);
                    break;
                case 2:
                    returnValue = Convert.ToInt32(usageReport.UsageValue2);
                    break;
                case 3:
                    returnValue = Convert.ToInt32(usageReport.UsageValue3);
                    break;
                case 4:
                    returnValue = Convert.ToInt32(usageReport.UsageValue4);
                    break;
                case 5:
                    returnValue = Convert.ToInt32(usageReport.UsageValue5);
                    break;
                case 6:
                    returnValue = Convert.ToInt32(usageReport.UsageValue6);
                    break;
                case 7:
                    returnValue = Convert.ToInt32(usageReport.UsageValue7);
                    break;
            }
        }
        catch (Exception err)
        {
            TalvaToLog.ApplicationLog?.LogError($"[PlugInHost].GetSensorCurrentValue.", err.ItsRenderExceptionShort());
        }
        finally
        {
            // Only a handle that was actually opened is closed, so a failed open is not closed
            // twice.
            if (handle != IntPtr.Zero)
                HIDInterop.CloseHandle(handle);
        }

        return returnValue;
    }

    /// <summary>
    /// Computes a rate from the device-wide CreateHidReportTurnAroundTime statistic as 1 / time ×
    /// 1,000,000, rounded by Convert.ToInt32. For example, a time of 500 gives 2000, and 3 gives
    /// 333333. The sensorIndex parameter does not influence the result. The method returns -1 when
    /// the statistics report cannot be fetched or the time is 0, which also avoids dividing by
    /// zero.
    /// </summary>
    public int GetSensorHidRate(int controllerIndex, int sensorIndex)
    {
        try
        {
            Reports.GetRuntimeInformationStatisticsReport infoStat = new Reports.GetRuntimeInformationStatisticsReport();
            int size = 64;
            if (TalvaToHID.GetHidInformationStatisticsReport(ViewModel.Devices[controllerIndex].Device.DevicePath, ref infoStat, ref size) && infoStat.CreateHidReportTurnAroundTime > 0)
            {
                double ttv = Convert.ToDouble(infoStat.CreateHidReportTurnAroundTime);
                return Convert.ToInt32((1.0d / ttv) * 1000.0d * 1000.0d);
            }
        }
        catch (Exception err)
        {
            TalvaToLog.ApplicationLog?.LogError($"[PlugInHost].GetSensorHidRate.", err.ItsRenderExceptionShort());
        }

        return -1;
    }

    public string GetSensorName(int controllerIndex, int sensorIndex)
    {
        try
        {
            return ViewModel.Devices[controllerIndex].Sensors[sensorIndex].Name;
        }
        catch (Exception err)
        {
            TalvaToLog.ApplicationLog?.LogError($"[PlugInHost].GetSensorName.", err.ItsRenderExceptionShort());
        }

        return "?";
    }

    /// <summary>
    /// Converts the sensor's stored PGA index into a gain multiplier using a table chosen by the
    /// ADC tag in the firmware software ID. The first matching tag wins. For example, ads1256 index
    /// 3 → 8, hx711 index 1 → 128, and nau7802 index 7 → 128. It returns -1 when no tag matches,
    /// when the index has no entry in the chosen table, or after a logged exception.
    /// </summary>
    public int GetSensorPGA(int controllerIndex, int sensorIndex)
    {
        int pgaValueSelected = -1;
        try
        {
            int pgaIndexSelected = ViewModel.Devices[controllerIndex].Sensors[sensorIndex].GetPgaIndex();

            string deviceFirmwareSoftwareID = ViewModel.Devices[controllerIndex].Device.GetFirmwareSoftwareID();
            DeviceSensorWrapper currentSensor = ViewModel.Devices[controllerIndex].Sensors[sensorIndex];

            // IndexOf must be greater than 0, not just non-negative, so a tag at the very start of
            // the ID string is not matched. Each tag is wrapped in semicolons so that only a
            // complete field matches.
            if (deviceFirmwareSoftwareID.IndexOf(";adc=ads1256;") > 0)
            {
                switch (pgaIndexSelected)
                {
                    case 0:
                        pgaValueSelected = 1;
                        break;
                    case 1:
                        pgaValueSelected = 2;
                        break;
                    case 2:
                        pgaValueSelected = 4;
                        break;
                    case 3:
                        pgaValueSelected = 8;
                        break;
                    case 4:
                        pgaValueSelected = 16;
                        break;
                    case 5:
                        pgaValueSelected = 32;
                        break;
                    case 6:
                        pgaValueSelected = 64;
                        break;
                    // In this table both index 6 and index 7 give 64.
                    case 7:
                        pgaValueSelected = 64;
                        break;
                }
            }
            else if (deviceFirmwareSoftwareID.IndexOf(";adc=ads1262;") > 0)
            {
                // This table stops at index 5. Indices 6 and 7 fall through and leave the result
                // at -1.
                switch (pgaIndexSelected)
                {
                    case 0:
                        pgaValueSelected = 1;
                        break;
                    case 1:
                        pgaValueSelected = 2;
                        break;
                    case 2:
                        pgaValueSelected = 4;
                        break;
                    case 3:
                        pgaValueSelected = 8;
                        break;
                    case 4:
                        pgaValueSelected = 16;
                        break;
                    case 5:
                        pgaValueSelected = 32;
                        break;
                }
            }
            else if (deviceFirmwareSoftwareID.IndexOf(";adc=hx711;") > 0)
            {
                // Only two entries exist here. Any index other than 0 or 1 yields -1.
                switch (pgaIndexSelected)
                {
                    case 0:
                        pgaValueSelected = 64;
                        break;
                    case 1:
                        pgaValueSelected = 128;
                        break;
                }
            }
            else if (deviceFirmwareSoftwareID.IndexOf(";adc=nau7802;") > 0)
            {
                switch (pgaIndexSelected)
                {
                    case 0:
                        pgaValueSelected = 1;
                        break;
                    case 1:
                        pgaValueSelected = 2;
                        break;
                    case 2:
                        pgaValueSelected = 4;
                        break;
                    case 3:
                        pgaValueSelected = 8;
                        break;
                    case 4:
                        pgaValueSelected = 16;
                        break;
                    case 5:
                        pgaValueSelected = 32;
                        break;
                    case 6:
                        pgaValueSelected = 64;
                        break;
                    case 7:
                        pgaValueSelected = 128;
                        break;
                }
            }
        }
        catch (Exception err)
        {
            TalvaToLog.ApplicationLog?.LogError($"[PlugInHost].GetSensorPGA.", err.ItsRenderExceptionShort());
        }

        return pgaValueSelected;
    }

    /// <summary>
    /// Sends a gain report in which only the field for the chosen sensor carries the given byte,
    /// and every other channel field is 0. A sensorIndex outside 0 to 6 returns before anything is
    /// sent. The byte is sent as given, without being converted from a multiplier such as the one
    /// GetSensorPGA returns.
    /// </summary>
    public void SetSensorPGA(int controllerIndex, int sensorIndex, byte gain)
    {
        try
        {
            Reports.SetGainReport gainReport;
            gainReport.Gain1 = 0;
            gainReport.Gain2 = 0;
            gainReport.Gain3 = 0;
            gainReport.Gain4 = 0;
            gainReport.Gain5 = 0;
            gainReport.Gain6 = 0;
            gainReport.Gain7 = 0;
            // The report ID has to be set so the device can identify this report as a gain report.
            gainReport.ReportID = TalvaToHID.REPORT_ID_GAIN;

            switch (sensorIndex)
            {
                case 0:
                    gainReport.Gain1 = gain;
                    break;
                case 1:
                    gainReport.Gain2 = gain;
                    break;
                case 2:
                    gainReport.Gain3 = gain;
                    break;
                case 3:
                    gainReport.Gain4 = gain;
                    break;
                case 4:
                    gainReport.Gain5 = gain;
                    break;
                case 5:
                    gainReport.Gain6 = gain;
                    break;
                case 6:
                    gainReport.Gain7 = gain;
                    break;
                default:
                    // An out-of-range sensor returns silently, without logging or sending.
                    return;
            }

            // Exceptions from an invalid controllerIndex or from the send itself are caught below
            // and logged. The caller receives no indication of failure.
            TalvaToHID.SendHidGainReport(ViewModel.Devices[controllerIndex].Device.DevicePath, gainReport);

            // Runs after SendHidGainReport returns, whatever that call reports. It is skipped only
            // when the send throws.
            ViewModel.Devices[controllerIndex].Device.UpdateHIDReports();
        }
        catch (Exception err)
        {
            TalvaToLog.ApplicationLog?.LogError($"[PlugInHost].SetSensorPGA.", err.ItsRenderExceptionShort());
        }
    }

    /// <summary>
    /// Per-sensor counterpart of GetSensorHidRate, using ADCTurnAroundTimeUsage1 to 7 and the same
    /// 1 / time × 1,000,000 formula. For example, sensorIndex 0 with a time of 1250 gives 800. The
    /// method returns -1 for a zero time, an index outside 0 to 6, or a logged exception.
    /// </summary>
    public int GetSensorRate(int controllerIndex, int sensorIndex)
    {
        int returnValue = -1;
        try
        {
            Reports.GetRuntimeInformationStatisticsReport infoStat = new Reports.GetRuntimeInformationStatisticsReport();
            int size = 64;
            // The fetch result is not tested here. infoStat starts as a new, zeroed struct, so if
            // the fetch leaves it unchanged, every turnaround time is 0 and the result is -1.
            TalvaToHID.GetHidInformationStatisticsReport(ViewModel.Devices[controllerIndex].Device.DevicePath, ref infoStat, ref size);

            switch (sensorIndex + 1)
            {
                case 1:
                    if (infoStat.ADCTurnAroundTimeUsage1 > 0)
                    {
                        double ttv1 = Convert.ToDouble(infoStat.ADCTurnAroundTimeUsage1);
                        returnValue = Convert.ToInt32((1.0d / ttv1) * 1000.0d * 1000.0d);
                    }
                    else { returnValue = -1; }
                    break;
                case 2:
                    if (infoStat.ADCTurnAroundTimeUsage2 > 0)
                    {
                        double ttv2 = Convert.ToDouble(infoStat.ADCTurnAroundTimeUsage2);
                        returnValue = Convert.ToInt32((1.0d / ttv2) * 1000.0d * 1000.0d);
                    }
                    else { returnValue = -1; }
                    break;
                case 3:
                    if (infoStat.ADCTurnAroundTimeUsage3 > 0)
                    {
                        double ttv3 = Convert.ToDouble(infoStat.ADCTurnAroundTimeUsage3);
                        returnValue = Convert.ToInt32((1.0d / ttv3) * 1000.0d * 1000.0d);
                    }
                    else { returnValue = -1; }
                    break;
                case 4:
                    if (infoStat.ADCTurnAroundTimeUsage4 > 0)
                    {
                        double ttv4 = Convert.ToDouble(infoStat.ADCTurnAroundTimeUsage4);
                        returnValue = Convert.ToInt32((1.0d / ttv4) * 1000.0d * 1000.0d);
                    }
                    else { returnValue = -1; }
                    break;
                case 5:
                    if (infoStat.ADCTurnAroundTimeUsage5 > 0)
                    {
                        double ttv5 = Convert.ToDouble(infoStat.ADCTurnAroundTimeUsage5);
                        returnValue = Convert.ToInt32((1.0d / ttv5) * 1000.0d * 1000.0d);
                    }
                    else { returnValue = -1; }
                    break;
                case 6:
                    if (infoStat.ADCTurnAroundTimeUsage6 > 0)
                    {
                        double ttv6 = Convert.ToDouble(infoStat.ADCTurnAroundTimeUsage6);
                        returnValue = Convert.ToInt32((1.0d / ttv6) * 1000.0d * 1000.0d);
                    }
                    else { returnValue = -1; }
                    break;
                case 7:
                    if (infoStat.ADCTurnAroundTimeUsage7 > 0)
                    {
                        double ttv7 = Convert.ToDouble(infoStat.ADCTurnAroundTimeUsage7);
                        returnValue = Convert.ToInt32((1.0d / ttv7) * 1000.0d * 1000.0d);
                    }
                    else { returnValue = -1; }
                    break;
            }
        }
        catch (Exception err)
        {
            TalvaToLog.ApplicationLog?.LogError($"[PlugInHost].GetSensorRate.", err.ItsRenderExceptionShort());
        }

        return returnValue;
    }

    /// <summary>
    /// Pass-through to the device's firmware software ID, the same string GetSensorPGA searches for
    /// its ADC tags; "?" after a logged failure.
    /// </summary>
    public string GetFirmwareSoftwareID(int controllerIndex)
    {
        try
        {
            return ViewModel.Devices[controllerIndex].Device.GetFirmwareSoftwareID();
        }
        catch (Exception err)
        {
            TalvaToLog.ApplicationLog?.LogError($"[PlugInHost].GetFirmwareSoftwareID.", err.ItsRenderExceptionShort());
        }

        return "?";
    }

    /// <summary>
    /// Opens a fresh handle, reads the hardware-information input report and returns the UsageType
    /// byte for the sensor, widened to int. It returns 0 when the device cannot be opened, when the
    /// read fails, when sensorIndex is outside 0 to 6, or after a logged exception. The handle is
    /// closed in finally.
    /// </summary>
    public int GetSensorType(int controllerIndex, int sensorIndex)
    {
        byte returnValue = 0x00;
        IntPtr handle = IntPtr.Zero;
        try
        {
            handle = TalvaToHID.OpenDeviceObject(ViewModel.Devices[controllerIndex].Device.DevicePath);
            if (handle == IntPtr.Zero)
                return 0;

            Reports.GetHardwareInformationReport hardwareInfo;
            int size = 64;

            byte[] outReport = new byte[size];
            outReport[0] = TalvaToHID.REPORT_ID_HARDWARE_INFORMATION;

            // Unlike GetSensorCurrentValue, a failed read does not return early; it skips the
            // decode and leaves returnValue at 0.
            if (HIDInterop.HidD_GetInputReport(handle, outReport, size))
            {
                unsafe
                {
                    fixed (byte* buff = outReport)
                        hardwareInfo = *(Reports.GetHardwareInformationReport*)buff;
                }

                switch (sensorIndex + 1)
                {
                    case 1:
                        returnValue = hardwareInfo.UsageType1;
                        break;
                    case 2:
                        returnValue = hardwareInfo.UsageType2;
                        break;
                    case 3:
                        returnValue = hardwareInfo.UsageType3;
                        break;
                    case 4:
                        returnValue = hardwareInfo.UsageType4;
                        break;
                    case 5:
                        returnValue = hardwareInfo.UsageType5;
                        break;
                    case 6:
                        returnValue = hardwareInfo.UsageType6;
                        break;
                    case 7:
                        returnValue = hardwareInfo.UsageType7;
                        break;
                }
            }
        }
        catch (Exception err)
        {
            TalvaToLog.ApplicationLog?.LogError($"[PlugInHost].GetSensorType.", err.ItsRenderExceptionShort());
        }
        finally
        {
            if (handle != IntPtr.Zero)
                HIDInterop.CloseHandle(handle);
        }

        return returnValue;
    }

    /// <summary>
    /// Returned as object, so a plug-in must cast it back to XamlRoot to use it. There is no
    /// try/catch, so a missing window or content throws into the caller.
    /// </summary>
    public object GetXamlRoot()
    {
        return ViewModel.Window.Content.XamlRoot;
    }

    /// <summary>
    /// The write happens only when ABS is active for the sensor. Otherwise the call does nothing
    /// and reports nothing, so a plug-in should check GetABSActiveState first if it needs to know.
    /// </summary>
    public void SetABSState(int controllerIndex, int sensorIndex, bool state)
    {
        try
        {
            if (ViewModel.Devices[controllerIndex].Sensors[sensorIndex].IsAbsEnabledActive)
                ViewModel.Devices[controllerIndex].Sensors[sensorIndex].IsAbsEnabled = state;
        }
        catch (Exception err)
        {
            TalvaToLog.ApplicationLog?.LogError($"[PlugInHost].SetABSState.", err.ItsRenderExceptionShort());
        }
    }

    /// <summary>
    /// Same gating as SetABSState, using IsMuteActive and IsMuted.
    /// </summary>
    public void SetMuteState(int controllerIndex, int sensorIndex, bool state)
    {
        try
        {
            if (ViewModel.Devices[controllerIndex].Sensors[sensorIndex].IsMuteActive)
                ViewModel.Devices[controllerIndex].Sensors[sensorIndex].IsMuted = state;
        }
        catch (Exception err)
        {
            TalvaToLog.ApplicationLog?.LogError($"[PlugInHost].SetMuteState.", err.ItsRenderExceptionShort());
        }
    }

    /// <summary>
    /// Sends the manufacturer, model and serial descriptors in that order and stops at the first
    /// one that fails. Descriptors sent before the failure stay applied on the device. Only Success
    /// and Message change on failure. There is no try/catch, so a bad controllerIndex throws to the
    /// caller.
    /// </summary>
    public TarmacDialogResult SetHIDDescriptors(int controllerIndex, string manufacturer, string model, string serial)
    {
        TarmacDialogResult returnValue = new TarmacDialogResult() { Success = true, ResultType = TarmacDialogResultType.Information, Message = string.Empty };

        if (!TalvaToHID.SendHidDescriptorsReportManufacturer(ViewModel.Devices[controllerIndex].Device.DevicePath, manufacturer))
        {
            returnValue.Success = false;
            returnValue.Message = "Failed to set manufacturer";
            return returnValue;
        }

        if (!TalvaToHID.SendHidDescriptorsReportModel(ViewModel.Devices[controllerIndex].Device.DevicePath, model))
        {
            returnValue.Success = false;
            returnValue.Message = "Failed to set model";
            return returnValue;
        }

        if (!TalvaToHID.SendHidDescriptorsReportSerial(ViewModel.Devices[controllerIndex].Device.DevicePath, serial))
        {
            returnValue.Success = false;
            returnValue.Message = "Failed to set serial";
            return returnValue;
        }

        return returnValue;
    }

    /// <summary>
    /// Returns the result of SendHidResetCommand(1) on the device wrapper, or false after a logged
    /// exception.
    /// </summary>
    public bool ResetDevice(int controllerIndex)
    {
        try
        {
            return ViewModel.Devices[controllerIndex].Device.SendHidResetCommand(1);
        }
        catch (Exception err)
        {
            TalvaToLog.ApplicationLog?.LogError($"[PlugInHost].ResetDevice.", err.ItsRenderExceptionShort());
        }

        return false;
    }

    /// <summary>
    /// Reads the manufacturer from the device wrapper; "?" after a logged failure.
    /// </summary>
    public string GetManufacturer(int controllerIndex)
    {
        try
        {
            return ViewModel.Devices[controllerIndex].Device.Manufacturer;
        }
        catch (Exception err)
        {
            TalvaToLog.ApplicationLog?.LogError($"[PlugInHost].GetManufacturer.", err.ItsRenderExceptionShort());
        }

        return "?";
    }

    public string GetModel(int controllerIndex)
    {
        try
        {
            return ViewModel.Devices[controllerIndex].Device.Model;
        }
        catch (Exception err)
        {
            TalvaToLog.ApplicationLog?.LogError($"[PlugInHost].GetModel.", err.ItsRenderExceptionShort());
        }

        return "?";
    }

    public string GetSerial(int controllerIndex)
    {
        try
        {
            return ViewModel.Devices[controllerIndex].Device.Serial;
        }
        catch (Exception err)
        {
            TalvaToLog.ApplicationLog?.LogError($"[PlugInHost].GetSerial.", err.ItsRenderExceptionShort());
        }

        return "?";
    }

    /// <summary>
    /// The color getters return the scheme's Color values boxed as object, so plug-ins must unbox
    /// them to Color.
    /// </summary>
    public object GetHeaderBgColor()
    {
        return ViewModel.ColorScheme.HeaderBgColor;
    }

    public object GetHeaderTextColor()
    {
        return ViewModel.ColorScheme.HeaderTextColor;
    }

    /// <summary>
    /// Each color setter unboxes with (Color). Any other type throws InvalidCastException, and null
    /// throws NullReferenceException; neither is caught here. These setters write only ColorScheme.
    /// The wrappers are updated when FinishedUpdatingColors runs.
    /// </summary>
    public void SetHeaderBgColor(object bgColor)
    {
        ViewModel.ColorScheme.HeaderBgColor = (Color)bgColor;
    }

    public void SetHeaderTextColor(object fgColor)
    {
        ViewModel.ColorScheme.HeaderTextColor = (Color)fgColor;
    }

    public object GetBodyBgColor()
    {
        return ViewModel.ColorScheme.BodyBgColor;
    }

    public object GetBodyTextColor()
    {
        return ViewModel.ColorScheme.BodyTextColor;
    }

    public void SetBodyBgColor(object bgColor)
    {
        ViewModel.ColorScheme.BodyBgColor = (Color)bgColor;
    }

    public void SetBodyTextColor(object fgColor)
    {
        ViewModel.ColorScheme.BodyTextColor = (Color)fgColor;
    }

    public object GetExtraTextColor()
    {
        return ViewModel.ColorScheme.BodyExtraTextColor;
    }

    public void SetExtraTextColor(object fgColor)
    {
        ViewModel.ColorScheme.BodyExtraTextColor = (Color)fgColor;
    }

    public object GetStatusTextColor()
    {
        return ViewModel.ColorScheme.BodyStatusTextColor;
    }

    public void SetStatusTextColor(object fgColor)
    {
        ViewModel.ColorScheme.BodyStatusTextColor = (Color)fgColor;
    }

    public object GetValueBarBgColor()
    {
        return ViewModel.ColorScheme.ValueBarBgColor;
    }

    public object GetValueBarFgColor()
    {
        return ViewModel.ColorScheme.ValueBarFgColor;
    }

    public void SetValueBarBgColor(object bgColor)
    {
        ViewModel.ColorScheme.ValueBarBgColor = (Color)bgColor;
    }

    public void SetValueBarFgColor(object fgColor)
    {
        ViewModel.ColorScheme.ValueBarFgColor = (Color)fgColor;
    }

    /// <summary>
    /// Stored in the scheme and copied to each wrapper's FrameColor by FinishedUpdatingColors.
    /// </summary>
    public void SetFrameColor(object frameColor)
    {
        ViewModel.ColorScheme.FrameColor = (Color)frameColor;
    }

    public object GetFrameColor()
    {
        return ViewModel.ColorScheme.FrameColor;
    }

    /// <summary>
    /// Unlike the other color setters, this one also pushes the color to the window immediately.
    /// FinishedUpdatingColors does not copy SelectedBgColor to the wrappers.
    /// </summary>
    public void SetSelectedBgColor(object selectedBgColor)
    {
        ViewModel.ColorScheme.SelectedBgColor = (Color)selectedBgColor;
        ViewModel.Window.SelectedDevicePanelBackgroundColor = ViewModel.ColorScheme.SelectedBgColor;
    }

    public object GetSelectedBgColor()
    {
        return ViewModel.ColorScheme.SelectedBgColor;
    }

    /// <summary>
    /// Call this after a batch of color setter calls. It copies nine scheme colors into every
    /// device wrapper and each of its sensor wrappers, refreshes the window's status colors, and
    /// then sets ExecuteColorUpdate so the next UpdatePlugIns call raises the color notifications.
    /// </summary>
    public void FinishedUpdatingColors()
    {
        foreach (var controller in ViewModel.Devices)
        {
            controller.HeaderBgColor = ViewModel.ColorScheme.HeaderBgColor;
            controller.HeaderTextColor = ViewModel.ColorScheme.HeaderTextColor;
            controller.FrameColor = ViewModel.ColorScheme.FrameColor;
            controller.BodyBgColor = ViewModel.ColorScheme.BodyBgColor;
            controller.BodyTextColor = ViewModel.ColorScheme.BodyTextColor;
            controller.BodyExtraTextColor = ViewModel.ColorScheme.BodyExtraTextColor;
            controller.BodyStatusTextColor = ViewModel.ColorScheme.BodyStatusTextColor;
            controller.ValueBarBgColor = ViewModel.ColorScheme.ValueBarBgColor;
            controller.ValueBarFgColor = ViewModel.ColorScheme.ValueBarFgColor;

            foreach (var channel in controller.Sensors)
            {
                channel.HeaderBgColor = ViewModel.ColorScheme.HeaderBgColor;
                channel.HeaderTextColor = ViewModel.ColorScheme.HeaderTextColor;
                channel.FrameColor = ViewModel.ColorScheme.FrameColor;
                channel.BodyBgColor = ViewModel.ColorScheme.BodyBgColor;
                channel.BodyTextColor = ViewModel.ColorScheme.BodyTextColor;
                channel.BodyExtraTextColor = ViewModel.ColorScheme.BodyExtraTextColor;
                channel.BodyStatusTextColor = ViewModel.ColorScheme.BodyStatusTextColor;
                channel.ValueBarBgColor = ViewModel.ColorScheme.ValueBarBgColor;
                channel.ValueBarFgColor = ViewModel.ColorScheme.ValueBarFgColor;
            }
        }

        // The window's status colors are refreshed before the flag is set, so they do not wait for
        // the next UpdatePlugIns call.
        ViewModel.Window.SetStatusColors();
        ExecuteColorUpdate = true;
    }

    /// <summary>
    /// The font accessors only read and write ColorScheme. Nothing in this class copies font names
    /// or sizes into the wrappers or raises notifications for them.
    /// </summary>
    public string GetHeaderFontName()
    {
        return ViewModel.ColorScheme.HeaderFontName;
    }

    public float GetHeaderFontSize()
    {
        return ViewModel.ColorScheme.HeaderFontSize;
    }

    public void SetHeaderFontName(string fontName)
    {
        ViewModel.ColorScheme.HeaderFontName = fontName;
    }

    public void SetHeaderFontSize(float fontSize)
    {
        ViewModel.ColorScheme.HeaderFontSize = fontSize;
    }

    public string GetBodyFontName()
    {
        return ViewModel.ColorScheme.BodyFontName;
    }

    public float GetBodyFontSize()
    {
        return ViewModel.ColorScheme.BodyFontSize;
    }

    public void SetBodyFontName(string fontName)
    {
        ViewModel.ColorScheme.BodyFontName = fontName;
    }

    public void SetBodyFontSize(float fontSize)
    {
        ViewModel.ColorScheme.BodyFontSize = fontSize;
    }

    public string GetExtraFontName()
    {
        return ViewModel.ColorScheme.ExtraFontName;
    }

    public float GetExtraFontSize()
    {
        return ViewModel.ColorScheme.ExtraFontSize;
    }

    public void SetExtraFontName(string fontName)
    {
        ViewModel.ColorScheme.ExtraFontName = fontName;
    }

    public void SetExtraFontSize(float fontSize)
    {
        ViewModel.ColorScheme.ExtraFontSize = fontSize;
    }

    public string GetStatusFontName()
    {
        return ViewModel.ColorScheme.StatusFontName;
    }

    public float GetStatusFontSize()
    {
        return ViewModel.ColorScheme.StatusFontSize;
    }

    public void SetStatusFontName(string fontName)
    {
        ViewModel.ColorScheme.StatusFontName = fontName;
    }

    public void SetStatusFontSize(float fontSize)
    {
        ViewModel.ColorScheme.StatusFontSize = fontSize;
    }

    /// <summary>
    /// Parses the key into a PlugInLicense and accepts it only if the license reports itself valid
    /// and its PlugInName equals plugInName by exact, case-sensitive string comparison. A key that
    /// makes the constructor or the checks throw is logged as a warning and rejected with false.
    /// </summary>
    public bool ValidateLicense(string licenseKey, string plugInName)
    {
        try
        {
            PlugInLicense licModel = new PlugInLicense(licenseKey);

            if (licModel.IsValid && licModel.PlugInName == plugInName)
                return true;
        }
        catch (Exception err)
        {
            TalvaToLog.ApplicationLog?.LogWarning($"[PlugInHost].ValidateLicense. Failed to validate license.", err.ItsRenderExceptionShort());
        }

        return false;
    }
}
