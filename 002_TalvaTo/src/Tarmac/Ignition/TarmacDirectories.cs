using System;
using System.IO;

namespace TalvaTo.Ignition.Code
{
    /// <summary>
    /// The folders the program keeps its data in, under the user's application data.
    /// </summary>
    public static class TarmacDirectories
    {
        public static string ApplicationDataDirectory { get; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TalvaTo", "Tarmac");

        /// <summary>
        /// Handed to the plug-ins, which each keep a subfolder of their own in it.
        /// </summary>
        public static string PlugInDirectory { get; } = Path.Combine(ApplicationDataDirectory, "PlugIns");

        public static string LogFilename { get; } = Path.Combine(ApplicationDataDirectory, "Tarmac.log.xml");

        public static void EnsureDirectoryExistence()
        {
            Directory.CreateDirectory(ApplicationDataDirectory);
            Directory.CreateDirectory(PlugInDirectory);
        }
    }
}
