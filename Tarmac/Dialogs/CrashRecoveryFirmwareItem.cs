/*
 * Holds one crash-recovery firmware row as plain settable text, plus a Tag carrying any attached
 * object.
 */
namespace TalvaTo.Tarmac.Dialogs
{
    public class CrashRecoveryFirmwareItem
    {
        public string CrashRecoveryName { set; get; }
        public string IsBetaName { set; get; }
        public string CrashRecoveryAdditionalInformation { set; get; }
        public object Tag { set; get; }
    }
}
