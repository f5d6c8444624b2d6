using System;
using System.Collections.Generic;
using System.Linq;

using SettingsConfiguration;
using SettingsConfiguration.DataModel;

namespace SettingsCore
{
    /// <summary>
    /// Manages settings.
    /// </summary>
    public class SettingsManager: IDisposable
    {
        private readonly string conn;
        private SettingsDB _dataContext;
        /// <summary>
        /// New pairs and groups wait here until CommitChanges. Lookups search these lists too, so a
        /// value set but not committed is still found.
        /// </summary>
        private List<NameValuePairs> _newSettings = new List<NameValuePairs>();
        private List<SettingsGroups> _newSettingsGroups = new List<SettingsGroups>();

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsManager"/> class.
        /// </summary>
        public SettingsManager()
        {
            conn = StringsStorage.SettingsDBConnectionString;
            GetNewDataContext();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsManager"/> class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        public SettingsManager(string connectionString)
        {
            conn = connectionString;
            GetNewDataContext();
        }

        #region public methods

        /// <summary>
        /// Disposes object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Tries the get value by name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="groupName">Name of the group.</param>
        /// <param name="result">The result.</param>
        /// <returns>
        /// <c>true</c> if [contains setting] [the specified name]; otherwise, <c>false</c>.
        /// </returns>
        public bool TryGetValueByName(string name, string groupName, out string result)
        {
            result = null;
            // A read also creates a pending group when the group is missing. That group is saved
            // by the next CommitChanges.
            SettingsGroups group = GetGroupByNameOrCreate(groupName);
            // Loads every stored pair into memory, adds the pending ones, then matches the name
            // ignoring case within the group. The group is matched as an object: every new group
            // has ID 0 until committed.
            NameValuePairs pair = _dataContext.NameValuePairs.AsEnumerable().Union(_newSettings).FirstOrDefault(u =>
                                                                                                                 (u.Name.ToLower() ==
                                                                                                                  name.ToLower())
                                                                                                                 &&
                                                                                                                 u.SettingsGroups ==
                                                                                                                 group);
            if (pair != null)
            {
                result = pair.Value;
            }
            return pair != null;
        }

        /// <summary>
        /// Sets the value by name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="groupName">Name of the group.</param>
        /// <param name="value">The value.</param>
        public void SetValueByName(string name, string groupName, string value)
        {
            SettingsGroups group = GetGroupByNameOrCreate(groupName);
            NameValuePairs pair = _dataContext.NameValuePairs.AsEnumerable().Union(_newSettings).FirstOrDefault(u =>
                                                                                                                 (u.Name.ToLower() ==
                                                                                                                  name.ToLower())
                                                                                                                 &&
                                                                                                                 u.SettingsGroups ==
                                                                                                                 group);
            if (pair == null)
            {
                pair = new NameValuePairs();
                pair.SettingsGroups = group;
                pair.Name = name;
                pair.Value = value;
                _newSettings.Add(pair);
            }
            else
            {
                // Edits the existing pair in place. A pair loaded from the database is tracked by
                // the context and saved by CommitChanges.
                pair.Value = value;
            }
        }
        #endregion //public methods

        private SettingsGroups GetGroupByNameOrCreate(string groupName)
        {
            SettingsGroups group = _dataContext.SettingsGroups.FirstOrDefault(u => u.Name.ToLower() == groupName.ToLower());
            if (group == null)
            {
                // Pending groups match ignoring case too, as stored groups do.
                group = _newSettingsGroups.Find(g => g.Name.ToLower() == groupName.ToLower());
                if (group == null)
                {
                    group = new SettingsGroups
                                {
                                    Name = groupName,
                                };
                    _newSettingsGroups.Add(group);
                }
            }
            return group;
        }

        #region destructor
        /// <summary>
        /// Finalizes an instance of the <see cref="SettingsManager"/> class.
        /// </summary>
        ~SettingsManager()
        {
            Dispose(false);
        }
        #endregion

        #region private methods

        /// <summary>
        /// Performs application-defined tasks associated with freeing,
        /// releasing, or resetting unmanaged resources.
        /// </summary>
        /// <param name="disposing">
        /// <b>true</b> to release both managed and unmanaged resources;
        /// <b>false</b> to release only unmanaged resources.
        /// </param>
        private void Dispose(bool disposing)
        {
            if (disposing)
                _dataContext.Dispose();
            else 
                if (_dataContext != null)
                    _dataContext.Dispose();
            GC.SuppressFinalize(this);
        }
        
        private void GetNewDataContext()
        {
            _dataContext = new SettingsDB(conn);
        }
        #endregion

        /// <summary>
        /// Rollbacks the changes.
        /// </summary>
        public void RollbackChanges()
        {
            // A fresh context drops tracked edits to stored rows as well as pending additions.
            _dataContext.Connection.Close();
            _dataContext.Dispose();
            _newSettings.Clear();
            _newSettingsGroups.Clear();
            GetNewDataContext();
        }

        /// <summary>
        /// Commits the changes.
        /// </summary>
        public void CommitChanges()
        {
            // Groups are queued before pairs. The lists are cleared only after SubmitChanges
            // succeeds, so a failed commit keeps pending items for a retry.
            _dataContext.SettingsGroups.InsertAllOnSubmit(_newSettingsGroups);
            _dataContext.NameValuePairs.InsertAllOnSubmit(_newSettings);
            _dataContext.SubmitChanges();
            _newSettings.Clear();
            _newSettingsGroups.Clear();
        }
    }
}
