using System;
using System.IO;
using Xunit;

// The per-user database, the static Scheduler and its timers are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SettingsConfiguration.Tests
{
    /// <summary>
    /// One temporary folder a test run: database files of their own for the tests that give a
    /// path, and the application-data folder (XDG_CONFIG_HOME under Mono) of the per-user database.
    /// </summary>
    internal static class TestPaths
    {
        private static readonly string Folder = Path.Combine(Path.GetTempPath(), "SettingsConfiguration.Tests", Guid.NewGuid().ToString());

        static TestPaths()
        {
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Folder);
        }

        /// <summary>
        /// Called before the first per-user manager or Scheduler is made.
        /// </summary>
        public static void UseUserFolder()
        {
        }

        public static string NewDatabaseFile()
        {
            return Path.Combine(Folder, Guid.NewGuid() + ".sdf");
        }
    }
}
