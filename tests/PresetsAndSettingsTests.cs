/*
 * Tests PresetsManager against the per-user database and SettingsManager against a file of its own
 * per test. Each using block disposes its manager, and the next block makes a new one, so every
 * check reads what the previous manager left in the database. The preset tests never call a
 * commit, so adding, editing and deleting a preset are saved without one. Settings, by contrast,
 * are written by CommitChanges, and RollbackChanges drops whatever is pending.
 */
using System.Linq;
using SettingsConfiguration.DataModel;
using SettingsConfiguration.MethodConfigure;
using SettingsConfiguration.PresetsConfigure;
using SettingsCore;
using Xunit;

namespace SettingsConfiguration.Tests
{
    public class PresetsManagerTests
    {
        /// <summary>
        /// The call is empty, but it makes TestPaths' static constructor run first, pointing the
        /// application-data folder at the run's temporary folder before any manager opens the
        /// database.
        /// </summary>
        public PresetsManagerTests()
        {
            TestPaths.UseUserFolder();
        }

        /// <summary>
        /// Commits custom methods to the per-user database, since the MethodsRepository constructor
        /// takes no path here, so the presets can link to them.
        /// </summary>
        private static Methods[] CommitMethods(params string[] names)
        {
            using (var repository = new MethodsRepository())
            {
                var methods = names.Select(repository.CreateNewCustomMethod).ToArray();
                repository.CommitChanges();
                return methods;
            }
        }

        [Fact]
        public void PresetAddedEditedAndDeletedIsSeenByANewManager()
        {
            var methods = CommitMethods("Preset method", "Other method");
            using (var presets = new PresetsManager())
                presets.AddNewPreset("Documents", "/home/a;/home/b", methods[0]);
            using (var presets = new PresetsManager())
            {
                // The name lookup ignores case. The method is re-read, so IDs are compared rather
                // than objects.
                var preset = presets.GetPresetByName("DOCUMENTS");
                Assert.Equal("/home/a;/home/b", preset.Folders);
                Assert.Equal(methods[0].ID, preset.Methods.ID);
                Assert.Same(preset, presets.GetPresetByID(preset.ID));
                // One edit changes the name, the folders and the method together. The next manager
                // finds the preset as Pictures, linked to Other method.
                presets.EditPreset(preset, "Pictures", "/home/c", methods[1]);
            }
            using (var presets = new PresetsManager())
            {
                var preset = presets.GetPresetByName("pictures");
                Assert.Equal("/home/c", preset.Folders);
                Assert.Equal("Other method", preset.Methods.Name);
                presets.DeletePreset(preset);
                // Deleting null is passed over without an exception.
                presets.DeletePreset(null);
            }
            using (var presets = new PresetsManager())
                Assert.DoesNotContain(presets.GetAllPresets(), u => u.Name == "Pictures");
            // The preset links the stored method; it does not store a copy of it.
            using (var repository = new MethodsRepository())
                Assert.Single(repository.GetAllMethods(), u => u.Name == "Preset method");
        }

        [Fact]
        public void PresetMayHaveNoMethod()
        {
            var method = CommitMethods("Dropped method")[0];
            int id;
            using (var presets = new PresetsManager())
            {
                // A preset may be made with no method, and it reads back with Methods null.
                id = presets.AddNewPreset("No method", "/none", null).ID;
                // Editing a preset to a null method clears its stored MethodID too.
                presets.EditPreset(presets.AddNewPreset("Method dropped", "/x", method), "Method dropped", "/x", null);
            }
            using (var presets = new PresetsManager())
            {
                Assert.Null(presets.GetPresetByID(id).Methods);
                Assert.Null(presets.GetPresetByName("Method dropped").MethodID);
            }
        }
    }

    public class SettingsManagerTests
    {
        private readonly string _file = TestPaths.NewDatabaseFile();

        /// <summary>
        /// Reads one setting through a new manager, giving null when TryGetValueByName finds none.
        /// </summary>
        private string Stored(string name, string group)
        {
            using (var settings = new SettingsManager(_file))
            {
                string value;
                return settings.TryGetValueByName(name, group, out value) ? value : null;
            }
        }

        [Fact]
        public void ValuesInNewGroupsReadBackIgnoringCase()
        {
            using (var settings = new SettingsManager(_file))
            {
                // The same name in two groups holds two values. Names and groups are both matched
                // ignoring case on the read-back.
                settings.SetValueByName("Passes", "Wipe", "3");
                settings.SetValueByName("Passes", "Window", "5");
                settings.CommitChanges();
                string value;
                Assert.True(settings.TryGetValueByName("PASSES", "Wipe", out value));
                Assert.Equal("3", value);
            }
            Assert.Equal("3", Stored("passes", "WIPE"));
            Assert.Equal("5", Stored("PASSES", "window"));
        }

        [Fact]
        public void OverwriteUnknownNameAndRollback()
        {
            using (var settings = new SettingsManager(_file))
            {
                settings.SetValueByName("Passes", "Wipe", "3");
                settings.CommitChanges();
                // A name differing only in case overwrites the stored value rather than adding a
                // second one, so Passes ends at 7.
                settings.SetValueByName("passes", "Wipe", "7");
                settings.CommitChanges();
                // The rollback drops both the 9 and the new Pending. A failed TryGetValueByName
                // sets its out value to null. The commit after the rollback has nothing left to
                // write.
                settings.SetValueByName("Passes", "Wipe", "9");
                settings.SetValueByName("Pending", "Wipe", "1");
                settings.RollbackChanges();

                string value;
                Assert.False(settings.TryGetValueByName("Pending", "Wipe", out value));
                Assert.Null(value);
                settings.CommitChanges();
            }
            Assert.Equal("7", Stored("Passes", "Wipe"));
            Assert.Null(Stored("Pending", "Wipe"));
        }
    }
}
