namespace TalvaTo.App.Detector.Enums
{
    /// <summary>
    /// The controller family and platform, as DetermineDeviceTypeFromReport reads them from the
    /// hardware information report. UNKNOWN is 0, the value before any report has been read.
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// Members after UNKNOWN are numbered 1, 2, 3 and so on in declaration order. Adding a
        /// member in the middle renumbers every later one.
        /// </summary>
        GALSAVAN_CT_UNKNOWN = 0,
        /// <summary>
        /// The detector's name for a device whose type could not be read.
        /// </summary>
        NOTFOUND = GALSAVAN_CT_UNKNOWN,
        GALSAVAN_CT_DIY,
        GALSAVAN_CT_DIY_DBI,
        GALSAVAN_CT_DUAL,
        GALSAVAN_CT_DUAL_DBI,
        GALSAVAN_CT_DUAL_X,
        GALSAVAN_CT_DUAL_X_DBI,
        GALSAVAN_CT_HX,
        GALSAVAN_CT_HX_MODERN,
        GALSAVAN_CT_HX_MODERN_ABS,
        GALSAVAN_CT_NG_DIY,
        GALSAVAN_CT_NG_DIY_DBI,
        GALSAVAN_CT_NG_DUAL,
        GALSAVAN_CT_NG_DUAL_DBI,
        GALSAVAN_CT_NG_DUAL_X,
        GALSAVAN_CT_NG_DUAL_X_DBI,
        GALSAVAN_CT_NG_HX_MODERN,
        GALSAVAN_CT_NG_HX_MODERN_32B,
        GALSAVAN_CT_NG_HX_MODERN_ABS,
        GALSAVAN_CT_NG_M_DUAL,
        GALSAVAN_CT_NG_M_DUAL_DBI,
        GALSAVAN_CT_NG_M_HX,
        GALSAVAN_CT_NG_M_HX_32B,
        GALSAVAN_CT_NG_M_HX_ABS,
        GALSAVAN_CT_NG_M_QUAD,
        GALSAVAN_CT_NG_M_QUAD_DBI,
        GALSAVAN_CT_NG_M_SINGLE,
        GALSAVAN_CT_NG_M_SINGLE_DBI,
        GALSAVAN_CT_NG_M_TRIPLE,
        GALSAVAN_CT_NG_M_TRIPLE_DBI,
        GALSAVAN_CT_NG_P_DUAL,
        GALSAVAN_CT_NG_P_DUAL_DBI,
        GALSAVAN_CT_NG_P_HX,
        GALSAVAN_CT_NG_P_HX_32B,
        GALSAVAN_CT_NG_P_QUAD,
        GALSAVAN_CT_NG_P_QUAD_DBI,
        GALSAVAN_CT_NG_P_SINGLE,
        GALSAVAN_CT_NG_P_SINGLE_DBI,
        GALSAVAN_CT_NG_P_TRIPLE,
        GALSAVAN_CT_NG_P_TRIPLE_DBI,
        GALSAVAN_CT_NG_QUAD,
        GALSAVAN_CT_NG_QUAD_DBI,
        GALSAVAN_CT_NG_QUAD_X,
        GALSAVAN_CT_NG_QUAD_X_DBI,
        GALSAVAN_CT_NG_Q_DUAL,
        GALSAVAN_CT_NG_Q_DUAL_DBI,
        GALSAVAN_CT_NG_Q_HX,
        GALSAVAN_CT_NG_Q_HX_32B,
        GALSAVAN_CT_NG_Q_HX_ABS,
        GALSAVAN_CT_NG_Q_QUAD,
        GALSAVAN_CT_NG_Q_QUAD_DBI,
        GALSAVAN_CT_NG_Q_SINGLE,
        GALSAVAN_CT_NG_Q_SINGLE_DBI,
        GALSAVAN_CT_NG_Q_TRIPLE,
        GALSAVAN_CT_NG_Q_TRIPLE_DBI,
        GALSAVAN_CT_NG_SINGLE,
        GALSAVAN_CT_NG_SINGLE_DBI,
        GALSAVAN_CT_NG_SINGLE_X,
        GALSAVAN_CT_NG_SINGLE_X_DBI,
        GALSAVAN_CT_NG_TRIPLE,
        GALSAVAN_CT_NG_TRIPLE_DBI,
        GALSAVAN_CT_NG_TRIPLE_X,
        GALSAVAN_CT_NG_TRIPLE_X_DBI,
        GALSAVAN_CT_QUAD,
        GALSAVAN_CT_QUAD_DBI,
        GALSAVAN_CT_QUAD_X,
        GALSAVAN_CT_QUAD_X_DBI,
        GALSAVAN_CT_SINGLE,
        GALSAVAN_CT_SINGLE_DBI,
        GALSAVAN_CT_SINGLE_X,
        GALSAVAN_CT_SINGLE_X_DBI,
        GALSAVAN_CT_TRIPLE,
        GALSAVAN_CT_TRIPLE_DBI,
        GALSAVAN_CT_TRIPLE_X,
        GALSAVAN_CT_TRIPLE_X_DBI,
    }

    /// <summary>
    /// StartGathering leaves NotRunning, Pause and Resume swap Running and Paused, and
    /// StopGathering sets Stopping. Only the poll thread's finally block returns to NotRunning.
    /// </summary>
    public enum GatheringStatus
    {
        NotRunning,
        Running,
        Paused,
        Stopping
    }

    /// <summary>
    /// The poll thread maps Linear linearly and every other value, None included, logarithmically.
    /// </summary>
    public enum ValueBarType
    {
        None,
        Linear,
        Logarithmic
    }
}
