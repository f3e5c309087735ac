/*
 * Seeds default folder settings the first time they are found empty, then saves them. When no
 * monitored directories exist, the Downloads and Desktop folders are registered with localized
 * labels, a quarantine folder under the application's local data path is stored, and the
 * tip-screen schedule is reset.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ActiveProtect.Common;
using ActiveProtect.Filesystem;
using ActiveProtect.Model;
using AbCommons.Helper;

namespace ActiveProtect
{
    public class ActiveProtectHelper
    {
        public static void CheckFolderSettings()
        {
            // A null list and an empty list both count as unset. Any existing entry leaves every
            // setting untouched, including quarantine and tip values.
            if (Settings.Instance.MonitoredDirectories != null && Settings.Instance.MonitoredDirectories.Count > 0)
            {
                return;
            }

            var monitoredDirectories = new List<MonitoredFolder>();
            var downloadFolderText = Application.Current.FindResource("ActiveProtect.Tutorial.YourDownloadFolder")?.ToString();
            var activeProtectDownloadFolder = new SpecialFolders().DownloadPath();

            monitoredDirectories.Add(new MonitoredFolder(activeProtectDownloadFolder, downloadFolderText));

            var desktopFolderText = Application.Current.FindResource("ActiveProtect.Tutorial.YourDesktop")?.ToString();
            var desktopFolder = new SpecialFolders().DesktopPath();

            monitoredDirectories.Add(new MonitoredFolder(desktopFolder, desktopFolderText));

            // The quarantine folder goes in its own one-element list, kept apart from the
            // monitored directories.
            var quarantaeneDir = new List<MonitoredFolder>();
            var quarantaeneFolderText = Application.Current.FindResource("ActiveProtect.Tutorial.Quarantaene")?.ToString();
            var quarantaeneFolder = new SpecialFolders().QuarantaenePath(ApplicationHelper.GetApplicationLocalAppDataPath(App.AppInformation));

            quarantaeneDir.Add(new MonitoredFolder(quarantaeneFolder, quarantaeneFolderText));

            Settings.Instance.MonitoredDirectories = monitoredDirectories;
            Settings.Instance.QuarantaeneFolder = quarantaeneDir;

            Settings.Instance.TipScreenLastShown = DateTime.Now;
            // The upper bound of Next is exclusive, so this yields 0 to 4.
            Settings.Instance.ShowTipScreenInRounds = new Random().Next(0, 5);

            Settings.Instance.Save();
        }
    }
}
