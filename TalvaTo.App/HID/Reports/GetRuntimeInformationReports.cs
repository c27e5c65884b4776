using System;
using System.Runtime.InteropServices;

namespace TalvaTo.App.HID.Reports
{
    /// <summary>
    /// Input report 0x41: the current value of each of the seven usages.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 64)]
    public struct GetRuntimeInformationUsageValuesReport
    {
        public byte ReportID;
        public UInt32 UsageValue1, UsageValue2, UsageValue3, UsageValue4, UsageValue5, UsageValue6, UsageValue7;
    }

    /// <summary>
    /// Input report 0x42: the calibrated minimum and maximum of each usage.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 64)]
    public struct GetRuntimeInformationMinMaxReport
    {
        public byte ReportID;
        public Int32 MinUsage1, MinUsage2, MinUsage3, MinUsage4, MinUsage5, MinUsage6, MinUsage7;
        public Int32 MaxUsage1, MaxUsage2, MaxUsage3, MaxUsage4, MaxUsage5, MaxUsage6, MaxUsage7;
    }

    /// <summary>
    /// Input report 0x43: how each usage is sampled; the gain code SetGainReport last set.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 64)]
    public struct GetRuntimeInformationSampleUsageReport
    {
        public byte ReportID;
        public byte Gain1, Gain2, Gain3, Gain4, Gain5, Gain6, Gain7;
    }

    /// <summary>
    /// Input report 0x44: turnaround times in microseconds, of building one HID report and of
    /// one ADC read per usage.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 64)]
    public struct GetRuntimeInformationStatisticsReport
    {
        public byte ReportID;
        public UInt32 CreateHidReportTurnAroundTime;
        public UInt32 ADCTurnAroundTimeUsage1, ADCTurnAroundTimeUsage2, ADCTurnAroundTimeUsage3, ADCTurnAroundTimeUsage4, ADCTurnAroundTimeUsage5, ADCTurnAroundTimeUsage6, ADCTurnAroundTimeUsage7;
    }

    /// <summary>
    /// Input report 0x45: the device's up time in milliseconds.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 64)]
    public struct GetRuntimeMiscValuesReport
    {
        public byte ReportID;
        public UInt32 UpTimeInMsValue;
    }

    /// <summary>
    /// Input report 0x47: per usage bit (bit 0 = usage 1), whether ABS and mute are offered
    /// (active) and whether they are on.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 64)]
    public struct GetRuntimeInformationAbsReport
    {
        public byte ReportID;
        public byte AbsActive;
        public byte AbsEnabled;
        public byte MuteActive;
        public byte Muted;
    }

    /// <summary>
    /// Output report 0x24: the gain code of each usage.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 64)]
    public struct SetGainReport
    {
        public byte ReportID;
        public byte Gain1, Gain2, Gain3, Gain4, Gain5, Gain6, Gain7;
    }
}
