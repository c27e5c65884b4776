using System.Runtime.InteropServices;

namespace TalvaTo.App.HID.Reports
{
    /// <summary>
    /// Input report 0x46: the type of each of the 32 buttons; 0 means no button.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 64)]
    public struct GetHardwareInformationButtonsReport
    {
        public byte ReportID;
        public byte ButtonType1, ButtonType2, ButtonType3, ButtonType4, ButtonType5, ButtonType6, ButtonType7, ButtonType8;
        public byte ButtonType9, ButtonType10, ButtonType11, ButtonType12, ButtonType13, ButtonType14, ButtonType15, ButtonType16;
        public byte ButtonType17, ButtonType18, ButtonType19, ButtonType20, ButtonType21, ButtonType22, ButtonType23, ButtonType24;
        public byte ButtonType25, ButtonType26, ButtonType27, ButtonType28, ButtonType29, ButtonType30, ButtonType31, ButtonType32;
    }
}
