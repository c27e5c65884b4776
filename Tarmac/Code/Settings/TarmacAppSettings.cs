using System;
using System.IO;
using System.Xml.Linq;
using Microsoft.Win32;
using TalvaTo.App.Log;
using TalvaTo.App.Services;
using TalvaTo.Ignition.Code;

namespace TalvaTo.Tarmac.Code.Settings
{
    /// <summary>
    /// The program's settings, kept as TarmacSettings.xml in the application data folder.
    /// </summary>
    public class TarmacAppSettings
    {
        public static TarmacAppSettings Settings { get; private set; } = new TarmacAppSettings();

        private static string FileName => Path.Combine(TarmacDirectories.ApplicationDataDirectory, "TarmacSettings.xml");

        public bool TopMostWindow { get; set; }
        public bool EnableBetaSoftware { get; set; }
        public bool EnableStartupMemory { get; set; }
        public bool RunAtLogon { get; set; }

        /// <summary>
        /// The window's place when it last closed; put back at start when EnableStartupMemory is on.
        /// </summary>
        public int WindowX { get; set; }
        public int WindowY { get; set; }
        public int WindowWidth { get; set; }
        public int WindowHeight { get; set; }

        /// <summary>
        /// The HQ web service; the default is the HQ stand-in on this machine.
        /// </summary>
        public string WebServiceUrl { get; set; } = "http://127.0.0.1:5080/";

        /// <summary>
        /// Reads the file, if there is one, and points WSProxy at the HQ address it holds.
        /// </summary>
        public static void Load()
        {
            try
            {
                if (File.Exists(FileName))
                {
                    XElement root = XDocument.Load(FileName).Root;
                    Settings = new TarmacAppSettings()
                    {
                        TopMostWindow = (bool?)root.Element("TopMostWindow") ?? false,
                        EnableBetaSoftware = (bool?)root.Element("EnableBetaSoftware") ?? false,
                        EnableStartupMemory = (bool?)root.Element("EnableStartupMemory") ?? false,
                        RunAtLogon = (bool?)root.Element("RunAtLogon") ?? false,
                        WindowX = (int?)root.Element("WindowX") ?? 0,
                        WindowY = (int?)root.Element("WindowY") ?? 0,
                        WindowWidth = (int?)root.Element("WindowWidth") ?? 0,
                        WindowHeight = (int?)root.Element("WindowHeight") ?? 0,
                        WebServiceUrl = (string)root.Element("WebServiceUrl") ?? Settings.WebServiceUrl
                    };
                }
            }
            catch (Exception ex)
            {
                TalvaToLog.ApplicationLog?.LogError("TarmacAppSettings.Load", ex.Message);
            }
            WSProxy.WebServiceUrl = Settings.WebServiceUrl;
        }

        /// <summary>
        /// Adds the program to the current user's Run key when RunAtLogon is on, and removes it when off.
        /// </summary>
        public static void ApplyRunAtLogon()
        {
            try
            {
                using RegistryKey run = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run");
                if (Settings.RunAtLogon)
                    run.SetValue("Tarmac", $"\"{Environment.ProcessPath}\"");
                else
                    run.DeleteValue("Tarmac", false);
            }
            catch (Exception ex)
            {
                TalvaToLog.ApplicationLog?.LogError("TarmacAppSettings.ApplyRunAtLogon", ex.Message);
            }
        }

        public static void Save()
        {
            try
            {
                new XDocument(new XElement("TarmacSettings",
                    new XElement("TopMostWindow", Settings.TopMostWindow),
                    new XElement("EnableBetaSoftware", Settings.EnableBetaSoftware),
                    new XElement("EnableStartupMemory", Settings.EnableStartupMemory),
                    new XElement("RunAtLogon", Settings.RunAtLogon),
                    new XElement("WindowX", Settings.WindowX),
                    new XElement("WindowY", Settings.WindowY),
                    new XElement("WindowWidth", Settings.WindowWidth),
                    new XElement("WindowHeight", Settings.WindowHeight),
                    new XElement("WebServiceUrl", Settings.WebServiceUrl))).Save(FileName);
            }
            catch (Exception ex)
            {
                TalvaToLog.ApplicationLog?.LogError("TarmacAppSettings.Save", ex.Message);
            }
        }
    }
}
