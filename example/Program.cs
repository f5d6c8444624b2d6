/*
 * Creates a custom wipe method with two passes, a preset that uses it and one stored setting, then
 * a daily schedule holding that preset, which it runs once with a printing callback. New
 * repository and manager instances then read each item back and print it. The order matters: the
 * preset needs the method object, and the schedule needs the preset. Each `using` block disposes
 * its instance before the next one opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SettingsConfiguration;
using SettingsConfiguration.DataModel;
using SettingsConfiguration.MethodConfigure;
using SettingsConfiguration.PresetsConfigure;
using SettingsConfiguration.ScheduleConfigure;
using SettingsCore;

namespace Example
{
    /// <summary>
    /// Does a caller's part once on the per-user database, then prints what new instances read back.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            Console.WriteLine("Database: " + StringsStorage.SettingsDBConnectionString);

            // Declared outside the `using` block, so the method outlives its repository and can be
            // handed to the preset and used for its ID when reading back.
            Methods method;
            using (var methods = new MethodsRepository())
            {
                method = methods.CreateNewCustomMethod("Example method");
                method.AddWipeStep(new RandomSequenceWipeStep());
                // Pattern pass given two bytes; Nodes stores such bytes in a VarBinary(4096)
                // column.
                method.AddWipeStep(new PatternWipeStep { Pattern = new byte[] { 0x0F, 0xA0 } });
                methods.CommitChanges();
            }

            Presets preset;
            // The folders argument is a single string with two paths joined by a semicolon, which
            // fits the one Folders column of Presets.
            using (var presets = new PresetsManager())
                preset = presets.AddNewPreset("Example preset", "/tmp/old-files;/tmp/drafts", method);

            using (var settings = new SettingsManager())
            {
                // The value goes in as the text "3", because NameValuePairs.Value is an NVarChar
                // column.
                settings.SetValueByName("Passes", "Example", "3");
                settings.CommitChanges();
            }

            var scheduler = new Scheduler();
            // The one-day interval comes back later through Schedule.Interval, which derives it
            // from two DateTime columns.
            var schedule = scheduler.AddNewSchedule(DateTime.Now, TimeSpan.FromDays(1), "Example schedule", new List<Presets> { preset });
            // Subscribed before RunSchedule, so the callback is registered by the time the
            // schedule runs.
            scheduler.SubscribeForSchedule(schedule, u => Console.WriteLine("Ran: " + u.Name));
            scheduler.RunSchedule(schedule);

            using (var methods = new MethodsRepository())
            {
                var stored = methods.GetMethodByID(method.ID);
                // Each wipe step's ToString result is trimmed, and the results are joined with ";
                // ".
                Console.WriteLine("Method: {0}, passes: {1}", stored.Name, string.Join("; ", stored.WipeSteps.Select(u => u.ToString().Trim())));
            }
            using (var presets = new PresetsManager())
            {
                var stored = presets.GetPresetByID(preset.ID);
                // stored.Methods is the Presets.Methods association, so the method name is reached
                // through the preset's MethodID.
                Console.WriteLine("Preset: {0}, folders: {1}, method: {2}", stored.Name, stored.Folders, stored.Methods.Name);
            }
            using (var settings = new SettingsManager())
            {
                string value;
                // The bool result is not checked; whatever the out parameter holds is printed.
                settings.TryGetValueByName("passes", "Example", out value);
                Console.WriteLine("Setting Example/Passes: " + value);
            }
            scheduler.Reset();
            // Single throws unless exactly one schedule has that ID.
            var storedSchedule = scheduler.GetAllSchedules().Single(u => u.ID == schedule.ID);
            Console.WriteLine("Schedule: {0}, next start: {1:yyyy-MM-dd HH:mm:ss}, every {2}, presets: {3}", storedSchedule.Name,
                              storedSchedule.NextStart, storedSchedule.Interval, storedSchedule.SchedulePresets.Count);
            // The scheduler was not in a `using` block, so it is disposed here by hand.
            scheduler.Dispose();
        }
    }
}
