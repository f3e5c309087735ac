/*
 * Keeps one shared settings object that XmlSerializer writes to and reads from settings.xml, in
 * the folder of the scan database file. Instance reads the file on its first access and keeps that
 * object for the rest of the process. Save writes the object's public properties back. Changes
 * made through Instance reach the file only when Save is called. Only a missing file or an
 * InvalidOperationException from deserializing falls back to defaults; other errors, such as a
 * denied read, reach the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using ActiveProtect.Common;

namespace ActiveProtect.Model
{
    /// <summary>
    /// The program's own settings, kept as XML beside the scan database in the application-data
    /// folder. Loaded on first use; a missing or unreadable file gives the defaults.
    /// </summary>
    public class Settings
    {
        private static Settings _instance;

        public static string SettingsFilename { get; } =
            Path.Combine(Path.GetDirectoryName(Configuration.ScanningDbFilename), "settings.xml");

        /// <summary>
        /// Created on the first read and then reused, so later edits to the file on disk are not
        /// seen until the process restarts.
        /// </summary>
        public static Settings Instance => _instance ?? (_instance = Load());

        public List<MonitoredFolder> MonitoredDirectories { get; set; } = new List<MonitoredFolder>();
        public List<MonitoredFolder> QuarantaeneFolder { get; set; } = new List<MonitoredFolder>();
        public DateTime TipScreenLastShown { get; set; }
        public int ShowTipScreenInRounds { get; set; }
        public string Language { get; set; } = "";
        public bool IsStartupWindow { get; set; }
        public bool IsTutorialOnStartup { get; set; }
        public bool StartupManualChanged { get; set; }

        public void Save()
        {
            // Creates the folder if it is not there yet, so the first save works before the scan
            // database folder exists; an existing folder is left as it is.
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFilename));
            // File.Create empties any existing file first, so the file holds only the latest save.
            using (var stream = File.Create(SettingsFilename))
            {
                new XmlSerializer(typeof(Settings)).Serialize(stream, this);
            }
        }

        private static Settings Load()
        {
            if (!File.Exists(SettingsFilename)) return new Settings();
            try
            {
                using (var stream = File.OpenRead(SettingsFilename))
                {
                    return (Settings)new XmlSerializer(typeof(Settings)).Deserialize(stream);
                }
            }
            catch (InvalidOperationException)
            {
                // XmlSerializer reports malformed XML as InvalidOperationException. These defaults
                // stay in memory only until Save is called.
                return new Settings();
            }
        }
    }
}
