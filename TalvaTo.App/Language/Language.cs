namespace TalvaTo
{
    /// <summary>
    /// The code hides some of its strings behind keys. They are not decoded here: SetKey returns
    /// its key unchanged, so what depends on those strings (device ids, the WMI query, the
    /// COM-port registry key, MD5's format) does not match real values.
    /// </summary>
    public static class Language
    {
        public static string SetKey(string key)
        {
            return key;
        }
    }
}
