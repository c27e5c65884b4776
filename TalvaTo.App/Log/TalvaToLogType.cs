namespace TalvaTo.App.Log
{
    /// <summary>
    /// Entries store the member's name, not its number, so members can be renumbered but not
    /// renamed.
    /// </summary>
    public enum TalvaToLogType
    {
        Information = 0,
        Warning = 1,
        Error = 2,
        Other = 3,
        Debug = 4
    }
}
