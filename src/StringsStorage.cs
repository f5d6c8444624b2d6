/*
 * Supplies the settings database location that PresetsManager, Scheduler and SettingsManager hand
 * to SettingsDB.
 */
using System;
using System.IO;

namespace SettingsConfiguration
{
    /// <summary>
    /// Store all strings using in code.
    /// </summary>
    public class StringsStorage
    {
        private static string _settingsDBfile = "SettingsDB.sdf";


        public static string SettingsDBConnectionString
        {
            get
            {
                // Joins the per-user application data folder with the file name.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), _settingsDBfile);
            }
        }
    }
}
