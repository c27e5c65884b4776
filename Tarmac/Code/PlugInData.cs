using TalvaTo.Tarmac.PlugIns;

namespace TalvaTo.Tarmac.Code
{
    /// <summary>
    /// A plug-in the host has initialized, with the abilities it answered.
    /// </summary>
    internal class PlugInData
    {
        internal ITarmacPlugInInterface PlugIn { get; set; }
        internal TarmacPlugInAbility Ability { get; set; }
    }

    internal enum TarmacMessageType
    {
        Information,
        Warning,
        Error
    }
}
