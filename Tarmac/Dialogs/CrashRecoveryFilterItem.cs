/*
 * Holds one crash-recovery filter row: a name, a description and an arbitrary Tag object.
 */
namespace TalvaTo.Tarmac.Dialogs
{
    public class CrashRecoveryFilterItem
    {
        public string Name { set; get; }
        public string Description { set; get; }
        public object Tag { set; get; }
    }
}
