/*
 * Holds a 64-byte HID report (report ID, item index, 62 string bytes) and copies it into a managed
 * array in the same order.
 */
using System.Runtime.InteropServices;

namespace TalvaTo.App.HID.Reports
{
    [StructLayout(LayoutKind.Sequential, Pack =1, Size =64)]
    public unsafe struct SetDescriptorsItemReport
    {
        public byte ReportID;
        public byte ItemIndex;
        public fixed byte ItemString[62];

        public byte[] ToArray()
        {
            byte[] returnArray = new byte[64];

            returnArray[0] = this.ReportID;
            returnArray[1] = this.ItemIndex;

            // Bytes 2 to 63 take ItemString[0] to [61], with the buffer pinned for each read.
            for (int i = 2; i < 64; i++)
            {
                fixed (byte* pFixedBuffer = this.ItemString)
                {

                    returnArray[i] = pFixedBuffer[i - 2];

                }
            }
            return returnArray;
        }
    }
}
