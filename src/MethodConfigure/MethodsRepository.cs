using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using SettingsConfiguration.DataModel;
using SettingsConfiguration.Properties;

namespace SettingsConfiguration.MethodConfigure
{
    /// <summary>
    /// Keeps additions and deletions in memory until CommitChanges; every lookup merges them with
    /// the rows of the current data context.
    /// </summary>
    public class MethodsRepository : IDisposable
    {
        private readonly string conn;
        private SettingsDB _dataContext;
        List<Methods> _newMethods = new List<Methods>();
        List<Methods> _deletedMethods = new List<Methods>();

        public MethodsRepository()
        {
            conn = StringsStorage.SettingsDBConnectionString;
            GetNewDataContext();
        }

        public MethodsRepository(string connectionString)
        {
            conn = connectionString;
            GetNewDataContext();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Find method by it's ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Methods GetMethodByID(int id)
        {
            // AsEnumerable makes the merge run in memory, as in GetAllMethods. Union adds unsaved
            // methods and Except hides pending deletions. Both compare by reference, and the context
            // returns one instance per row. A method created here keeps ID 0 until committed.
            return _dataContext.Methods.AsEnumerable().Union(_newMethods)
                .Except(_deletedMethods).FirstOrDefault(u => u.ID == id);
        }
        /// <summary>
        /// Find method by it's name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Methods GetMethodByName(string name)
        {
            // Matching ignores case by lowering both sides.
            return _dataContext.Methods.AsEnumerable().Union(_newMethods)
                .Except(_deletedMethods).FirstOrDefault(u => u.Name.ToLower() == name.ToLower());
        }

        /// <summary>
        /// Gets all methods
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Methods> GetAllMethods()
        {
            // AsEnumerable makes the merge run in memory, so new and deleted methods never reach
            // SQL translation.
            return _dataContext.Methods.AsEnumerable().Union(_newMethods)
                .Except(_deletedMethods);
        }

        /// <summary>
        /// Roll back changes and invalidate all data
        /// </summary>
        public void RollbackChanges()
        {
            // Pending lists are emptied first. Then the context is replaced, so edits to entities
            // loaded earlier are no longer tracked or saved.
            _newMethods.Clear();
            _deletedMethods.Clear();

            _dataContext.Connection.Close();
            _dataContext.Dispose();
            GetNewDataContext();
        }

        /// <summary>
        /// Commit all changes to the database
        /// </summary>
        public void CommitChanges()
        {
            // The first submit inserts new methods and removes deleted ones, so the loop below
            // sees only rows that now exist.
            _dataContext.Methods.InsertAllOnSubmit(_newMethods);
            _dataContext.Methods.DeleteAllOnSubmit(_deletedMethods);

            _dataContext.SubmitChanges();

            //save all changes for wipe steps
            // ReSharper disable once LoopCanBeConvertedToQuery
            // ReSharper disable once NotAccessedVariable
            foreach (var method in _dataContext.Methods)
                if (method.HaveChanges)
                    AssignWipeStepsToCustomMethod(method, method.WipeSteps);
            // AssignWipeStep submits on its own. This final submit writes whatever it left
            // pending.
            _dataContext.SubmitChanges();

            // Cleared only after both submits return; if one throws, the pending lists stay as
            // they were.
            _newMethods.Clear();
            _deletedMethods.Clear();
        }

        /// <summary>
        /// Create new non custom method
        /// </summary>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        public Methods CreateNewNonCustomMethod(string name, string description)
        {
            // Not persisted until CommitChanges; ID stays 0 until then.
            var result = new Methods { Name = name, IsCustom = false, Desciption = description };
            _newMethods.Add(result);
            return result;
        }

        /// <summary>
        /// Create new custom method
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Methods CreateNewCustomMethod(string name)
        {
            // Description is empty rather than null because the column is NOT NULL.
            var result = new Methods {IsCustom = true, Name = name, Desciption = ""};
            _newMethods.Add(result);
            return result;
        }
        /// <summary>
        /// Renames custom method
        /// </summary>
        /// <param name="method"></param>
        /// <param name="name"></param>
        public void RenameCustomMethod(Methods method, string name)
        {
            // A null method is ignored without error.
            if (method != null)
                method.Name = name;   
        }

        /// <summary>
        /// We can't serialize wipe steps, so we need to save it as node
        /// </summary>
        /// <param name="method"></param>
        /// <param name="wipeSteps"></param>
        /// <returns></returns>
        public void AssignWipeStepsToCustomMethod(Methods method, ObservableCollection<WipeStep> wipeSteps)
        {
            if (method != null)
                method.AssignWipeStep(wipeSteps, _dataContext);
        }

        /// <summary>
        /// Get new data context from database
        /// </summary>
        private void GetNewDataContext()
        {
            //dispose existing context
            if (_dataContext != null)
                _dataContext.Dispose();

            //create new data context
            _dataContext = new SettingsDB(conn);
        }

        //dispose pattern
        ~MethodsRepository()
        {
            Dispose(false);
        }
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                //dispose everything here
                _dataContext.Dispose();
            }
            else if (_dataContext != null)
                _dataContext.Dispose();

            // Stops the finalizer from disposing the context a second time after an explicit
            // Dispose.
            GC.SuppressFinalize(this);
        }

        public void DeleteCustomMethod(Methods method)
        {
            // A method never committed is just dropped; anything else is queued for deletion on
            // commit.
            if (_newMethods.Contains(method))
            {
                _newMethods.Remove(method);
                return;
            }
            
            _deletedMethods.Add(method);
        }
    }
}
