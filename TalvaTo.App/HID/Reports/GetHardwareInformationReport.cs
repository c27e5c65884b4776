using System.Runtime.InteropServices;

namespace TalvaTo.App.HID.Reports
{
    /// <summary>
    /// Input report 0x40: firmware version and type, the usage type of each of the seven usage
    /// values (5 marks the button bits), and the platform and bootloader names as zero-padded
    /// ASCII.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 64)]
    public unsafe struct GetHardwareInformationReport
    {
        public byte ReportID;
        public byte FirmwareVersionMajor;
        public byte FirmwareVersionMinor;
        public byte FirmwareTypeMajor;
        public byte FirmwareTypeMinor;
        public byte FirmwareSubTypeMajor;
        public byte FirmwareSubTypeMinor;
        public byte UsageType1;
        public byte UsageType2;
        public byte UsageType3;
        public byte UsageType4;
        public byte UsageType5;
        public byte UsageType6;
        public byte UsageType7;
        public fixed byte PlatformName[16];
        public fixed byte BootloaderName[16];

        /// <summary>
        /// The platform name's bytes up to the first zero.
        /// </summary>
        public byte[] CopyPlatformNameToManagedArray()
        {
            fixed (byte* name = this.PlatformName)
            {
                return TalvaToHID.CopyUntilZero(name, 16);
            }
        }

        /// <summary>
        /// The bootloader name's bytes up to the first zero.
        /// </summary>
        public byte[] CopyBootloaderNameToManagedArray()
        {
            fixed (byte* name = this.BootloaderName)
            {
                return TalvaToHID.CopyUntilZero(name, 16);
            }
        }
    }
}
