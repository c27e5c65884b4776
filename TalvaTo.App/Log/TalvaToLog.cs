using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TalvaTo.App.Log
{
    /// <summary>
    /// A log kept in memory and written to its file as TalvaToLogEntry XML after every entry.
    /// </summary>
    public class TalvaToLog
    {
        /// <summary>
        /// Joins the user id and the HID serial into a device's settings key.
        /// </summary>
        public const string DEVICE_SERIAL = "_DEVICE_SERIAL_";

        /// <summary>
        /// What a settings lookup answers when nothing could be retrieved.
        /// </summary>
        public const string VALUE_NOT_FOUND = "Error";

        /// <summary>
        /// The program's own log; null until the program opens it.
        /// </summary>
        public static TalvaToLog ApplicationLog { get; set; }

        private readonly object _lock = new object();

        public string FileName { get; private set; }
        public string Name { get; private set; }
        public List<TalvaToLogEntry> Entries { get; private set; } = new List<TalvaToLogEntry>();

        /// <summary>
        /// With loadExisting false the log starts empty and its file is replaced by the next entry.
        /// </summary>
        public TalvaToLog(string filename, string name, bool loadExisting)
        {
            FileName = filename;
            Name = name;
            if (loadExisting && File.Exists(filename))
            {
                Entries = XDocument.Load(filename).Root.Elements("logentry").Select(xe => new TalvaToLogEntry(xe)).ToList();
            }
        }

        public void LogInformation(string title, string text) => Log(TalvaToLogType.Information, title, text);
        public void LogWarning(string title, string text) => Log(TalvaToLogType.Warning, title, text);
        public void LogError(string title, string text) => Log(TalvaToLogType.Error, title, text);
        public void LogDebug(string title, string text) => Log(TalvaToLogType.Debug, title, text);
        public void LogOther(string title, string text) => Log(TalvaToLogType.Other, title, text);

        private void Log(TalvaToLogType type, string title, string text)
        {
            lock (_lock)
            {
                Entries.Add(new TalvaToLogEntry() { Type = type, Title = title, Text = text ?? string.Empty, When = DateTime.Now });
                try
                {
                    XElement root = new XElement("log", new XAttribute("name", Name));
                    Entries.ForEach(entry => root.Add(entry.ToXElement()));
                    new XDocument(new XDeclaration("1.0", "utf-8", null), root).Save(FileName);
                }
                catch (Exception)
                {
                    // A log that cannot be written must not stop the program; the entry stays in
                    // memory.
                }
            }
        }
    }
}
