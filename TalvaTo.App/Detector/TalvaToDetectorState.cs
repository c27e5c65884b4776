namespace TalvaTo.App.Detector
{
    /// <summary>
    /// Start acts only from NotRunning, and Stop only from Running.
    /// </summary>
    public enum TalvaToDetectorState
    {
        NotRunning,
        Running
    }
}
