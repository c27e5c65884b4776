namespace TalvaTo.App.Services.Op
{
    public enum TarmacOpAction
    {
        /// <summary>
        /// Sent by name in the Action attribute, so the names matter, not the order.
        /// </summary>
        NotSet,
        SaveCustomerSettings,
        RetrieveCustomerSettings,
        RetrieveFirmwares,
        RetrieveAllAvailableFirmwares,
        DownloadFirmware
    }
}
