using System;
using System.Collections.Generic;
using System.Linq;

using SettingsConfiguration.DataModel;

namespace SettingsConfiguration.PresetsConfigure
{
    /// <summary>
    /// Manages presets in local db.
    /// </summary>
    public class PresetsManager : IDisposable
    {
        #region Private Fields
        /// <summary>
        /// One context per manager. Entities it returns are tracked by it, so edits and deletes
        /// must go through this same instance.
        /// </summary>
        private readonly SettingsDB _dataContext;
        #endregion // Private Fields

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="PresetsManager"/> class.
        /// </summary>
        public PresetsManager()
        {
            _dataContext = new SettingsDB(StringsStorage.SettingsDBConnectionString);
        }
        #endregion // Constructor

        #region Public Methods
        /// <summary>
        /// Disposes object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Gets the preset by name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public Presets GetPresetByName(string name)
        {
            // Matches the name ignoring case. Returns null when no preset has that name.
            return _dataContext.Presets.FirstOrDefault(u => u.Name.ToLower() == name.ToLower());
        }

        /// <summary>
        /// Gets the preset by id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        public Presets GetPresetByID(int id)
        {
            return _dataContext.Presets.FirstOrDefault(u => u.ID == id);
        }

        /// <summary>
        /// Adds the new preset.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="folders">The folders.</param>
        /// <returns></returns>
        public Presets AddNewPreset(string name, string folders, Methods method)
        {
            var preset = new Presets();
            preset.Name = name;
            // The method comes from another context (a MethodsRepository): link this context's own
            // instance of it.
            preset.Methods = method == null ? null : _dataContext.Methods.Single(u => u.ID == method.ID);
            preset.Folders = folders;
            _dataContext.Presets.InsertOnSubmit(preset);
            // Saved right away rather than batched, so the preset is stored when this returns.
            _dataContext.SubmitChanges();
            return preset;
        }

        /// <summary>
        /// Edits the preset.
        /// </summary>
        /// <param name="preset">The preset.</param>
        /// <param name="name">The name.</param>
        /// <param name="folders">The folders.</param>
        public void EditPreset(Presets preset, string name, string folders, Methods method)
        {
            // The preset must have come from this manager's context. Changes to an object this
            // context does not track are not written by SubmitChanges.
            preset.Name = name;
            preset.Methods = method == null ? null : _dataContext.Methods.Single(u => u.ID == method.ID);
            preset.Folders = folders;
            _dataContext.SubmitChanges();
        }

        /// <summary>
        /// Gets all presets.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Presets> GetAllPresets()
        {
            // The query runs once here, so callers enumerate a list rather than re-running it.
            return _dataContext.Presets.ToList();
        }

        /// <summary>
        /// Deletes the preset.
        /// </summary>
        /// <param name="preset">The preset.</param>
        public void DeletePreset(Presets preset)
        {
            // A null preset is ignored and nothing is saved.
            if (preset != null)
            {
                _dataContext.Presets.DeleteOnSubmit(preset);
                _dataContext.SubmitChanges();
            }
        }
        #endregion //Public Methods

        #region Destructor
        /// <summary>
        /// Finalizes an instance of the <see cref="PresetsManager"/> class.
        /// </summary>
        ~PresetsManager()
        {
            Dispose(false);
        }
        #endregion //Destructor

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
            // Stops the finalizer from running again after an explicit Dispose.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
