using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace SettingsConfiguration.DataModel
{
    /// <summary>
    /// LINQ to SQL data context of the per-user settings database, a SQL Server Compact file. The
    /// schema is the attribute mapping of the entity classes.
    /// </summary>
    [Database(Name = "SettingsDB")]
    public class SettingsDB : DataContext
    {
        private static readonly MappingSource mappingSource = new AttributeMappingSource();

        /// <summary>
        /// Opens the database at the given .sdf file path, creating it from the mapping when the
        /// file does not exist yet.
        /// </summary>
        public SettingsDB(string connection) : base(connection, mappingSource)
        {
            if (!DatabaseExists())
                CreateDatabase();
        }

        public Table<Methods> Methods
        {
            get { return GetTable<Methods>(); }
        }

        public Table<Nodes> Nodes
        {
            get { return GetTable<Nodes>(); }
        }

        public Table<Presets> Presets
        {
            get { return GetTable<Presets>(); }
        }

        public Table<Schedule> Schedule
        {
            get { return GetTable<Schedule>(); }
        }

        public Table<SchedulePresets> SchedulePresets
        {
            get { return GetTable<SchedulePresets>(); }
        }

        public Table<NameValuePairs> NameValuePairs
        {
            get { return GetTable<NameValuePairs>(); }
        }

        public Table<SettingsGroups> SettingsGroups
        {
            get { return GetTable<SettingsGroups>(); }
        }
    }
}
