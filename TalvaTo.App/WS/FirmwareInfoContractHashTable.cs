namespace TalvaTo.WS.Types
{
    public static class FirmwareInfoContractHashTable
    {
        /// <summary>
        /// The element name of one firmware in HQ's firmware lists, as DeviceFirmwareResult writes
        /// it.
        /// </summary>
        public const string FirmwareInfoContractFirmwareKey = "firmware";
    }
}
