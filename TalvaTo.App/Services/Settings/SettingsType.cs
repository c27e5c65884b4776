namespace TalvaTo.App.Services.Settings
{
    /// <summary>
    /// What a stored settings record belongs to; sent to HQ as its integer value.
    /// </summary>
    public enum SettingsType
    {
        SettingsTypeController = 1
    }
}
