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

        /// <summary>
        /// Creates the folders, and puts the firmware uploader scripts that ship with the program
        /// into the application data folder, where the firmware dialogs run them.
        /// </summary>
        public static void EnsureDirectoryExistence()
        {
            Directory.CreateDirectory(ApplicationDataDirectory);
            Directory.CreateDirectory(PlugInDirectory);
            foreach (string script in Directory.GetFiles(AppContext.BaseDirectory, "*.bat"))
            {
                File.Copy(script, Path.Combine(ApplicationDataDirectory, Path.GetFileName(script)), true);
            }
        }
    }
}
