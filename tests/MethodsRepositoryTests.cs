/*
 * Exercises MethodsRepository against a database file of its own per test, since xUnit builds a
 * new instance, and so a new _file, for every test. Most tests write through one repository,
 * dispose it, and read back through a second repository on the same file, so what they check is
 * what a later reader gets from the file. CommitThreePassMethod and StoredPasses are the shared
 * write and read halves. The tests cover pass order, edits to the pass chain, lookup, rename,
 * delete and rollback.
 */
using System.Linq;
using SettingsConfiguration.DataModel;
using SettingsConfiguration.MethodConfigure;
using Xunit;

namespace SettingsConfiguration.Tests
{
    public class MethodsRepositoryTests
    {
        private readonly string _file = TestPaths.NewDatabaseFile();

        /// <summary>
        /// Commits a custom method with one random pass and two pattern passes. The repository is
        /// disposed before the caller gets the method, and the callers ignore it and re-read
        /// through a new repository.
        /// </summary>
        private Methods CommitThreePassMethod()
        {
            using (var repository = new MethodsRepository(_file))
            {
                var method = repository.CreateNewCustomMethod("Three passes");
                method.AddWipeStep(new RandomSequenceWipeStep());
                method.AddWipeStep(new PatternWipeStep { Pattern = new byte[] { 0x0F, 0xA0 } });
                method.AddWipeStep(new PatternWipeStep { Pattern = new byte[] { 0x55 } });
                repository.CommitChanges();
                return method;
            }
        }

        /// <summary>
        /// Reads a method's passes back through a new repository as their ToString texts.
        /// GetMethodByName gives null for an unknown name, so an unknown name throws
        /// NullReferenceException here.
        /// </summary>
        private string[] StoredPasses(string name)
        {
            using (var repository = new MethodsRepository(_file))
                return repository.GetMethodByName(name).WipeSteps.Select(u => u.ToString()).ToArray();
        }

        [Fact]
        public void CommittedPassesReadBackInOrderFromANewRepository()
        {
            CommitThreePassMethod();
            using (var repository = new MethodsRepository(_file))
            {
                var method = repository.GetAllMethods().Single();
                Assert.True(method.IsCustom);
                // Each expected text follows PatternWipeStep.ToString: every byte in hex after a
                // space, plus a trailing space. So { 0x0F, 0xA0 } gives " 0F A0 ".
                Assert.Equal(new[] { "Random", " 0F A0 ", " 55 " }, method.WipeSteps.Select(u => u.ToString()));
                // Loading is no change, and a commit leaves none pending.
                Assert.False(method.HaveChanges);
                method.AddWipeStep(new RandomSequenceWipeStep());
                repository.CommitChanges();
                Assert.False(method.HaveChanges);
            }
        }

        [Fact]
        public void PassRemovedAndAddedIsSavedAsTheNewChain()
        {
            CommitThreePassMethod();
            using (var repository = new MethodsRepository(_file))
            {
                var method = repository.GetMethodByName("Three passes");
                // RemoveAt(1) drops the 0F A0 pass and the new 77 pass goes on the end. The stored
                // Random, 55, 77 shows that both the removal and the addition were saved in that
                // order.
                method.WipeSteps.RemoveAt(1);
                method.AddWipeStep(new PatternWipeStep { Pattern = new byte[] { 0x77 } });
                repository.CommitChanges();
            }
            Assert.Equal(new[] { "Random", " 55 ", " 77 " }, StoredPasses("Three passes"));
        }

        [Fact]
        public void FindsByIdAndNameWithUnsavedShownAndDeletedHidden()
        {
            using (var repository = new MethodsRepository(_file))
            {
                // One committed method and one left pending, so the lookups below must find both.
                var saved = repository.CreateNewNonCustomMethod("Saved", "Two passes");
                repository.CommitChanges();
                var unsaved = repository.CreateNewCustomMethod("Unsaved");

                Assert.Same(saved, repository.GetMethodByID(saved.ID));
                // Name lookups ignore case, and they find the uncommitted method as well.
                Assert.Same(saved, repository.GetMethodByName("sAVED"));
                Assert.Same(unsaved, repository.GetMethodByName("UNSAVED"));
                Assert.Null(repository.GetMethodByName("Unknown"));

                // The deletion is not committed, yet the lookups by ID and by name and
                // GetAllMethods stop showing the method at once. DeleteCustomMethod accepts a
                // method made by CreateNewNonCustomMethod.
                repository.DeleteCustomMethod(saved);
                Assert.Null(repository.GetMethodByID(saved.ID));
                Assert.Null(repository.GetMethodByName("Saved"));
                Assert.Equal(new[] { unsaved }, repository.GetAllMethods());
            }
        }

        [Fact]
        public void RenameAndDeleteAreSavedByCommit()
        {
            using (var repository = new MethodsRepository(_file))
            {
                var renamed = repository.CreateNewCustomMethod("Old name");
                var deleted = repository.CreateNewCustomMethod("Deleted");
                repository.CommitChanges();
                // Renaming null is passed over without error. Deleting a method that was never
                // committed leaves nothing to write, so after the commit the file holds only New
                // name.
                repository.RenameCustomMethod(renamed, "New name");
                repository.RenameCustomMethod(null, "Ignored");
                repository.DeleteCustomMethod(deleted);
                repository.DeleteCustomMethod(repository.CreateNewCustomMethod("Never saved"));
                repository.CommitChanges();
            }
            using (var repository = new MethodsRepository(_file))
                Assert.Equal(new[] { "New name" }, repository.GetAllMethods().Select(u => u.Name));
        }

        [Fact]
        public void RollbackDropsPendingAdditionsDeletionsAndEdits()
        {
            CommitThreePassMethod();
            using (var repository = new MethodsRepository(_file))
            {
                // Everything after this commit is pending: a rename, an added pass, a deletion and
                // a new method.
                var kept = repository.CreateNewCustomMethod("Kept");
                repository.CommitChanges();
                var method = repository.GetMethodByName("Three passes");
                repository.RenameCustomMethod(method, "Renamed");
                method.AddWipeStep(new RandomSequenceWipeStep());
                repository.DeleteCustomMethod(kept);
                repository.CreateNewCustomMethod("Added");

                // The rollback drops all four, so the commit that follows has nothing to write.
                // The names are sorted because GetAllMethods' order is not checked.
                repository.RollbackChanges();
                repository.CommitChanges();
            }
            using (var repository = new MethodsRepository(_file))
                Assert.Equal(new[] { "Kept", "Three passes" }, repository.GetAllMethods().Select(u => u.Name).OrderBy(u => u));
            Assert.Equal(new[] { "Random", " 0F A0 ", " 55 " }, StoredPasses("Three passes"));
        }
    }
}
