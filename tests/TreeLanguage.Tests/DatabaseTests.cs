/*
 * Tests LambdaDatabase over a MemoryDatabase. Each item is published to the environment manager
 * under the prefix "Data.", so programs read it like a built-in. Adding, retyping or removing an
 * item changes both the memory store and the environment. The constructor writes Count = 5 into
 * memory before the database is built over it, so Data.Count is visible from the start. Changes
 * that would break compiled code using an item throw and leave everything as it was.
 */
using TreeLanguage.Core;
using TreeLanguage.Core.Cache;
using TreeLanguage.Parsing;
using Utilities;
using Xunit;

namespace TreeLanguage.Tests
{
    public class DatabaseTests
    {
        private readonly EnvironmentManager Manager = new EnvironmentManager(BuiltInEnvironment.Instance);
        private readonly MemoryDatabase Memory = new MemoryDatabase();
        private readonly LambdaDatabase<MemoryDatabaseItem> Database;

        public DatabaseTests()
        {
            Write(Memory.Add("Count", UniversalSimpleType.Number), 5);
            Database = new LambdaDatabase<MemoryDatabaseItem>("Data.", Manager, PlainUniversalToLambdaConverter.Instance, Memory);
        }

        private static void Write(IUniversalDatabaseItem item, double value)
        {
            using (var writer = item.CreateWriter())
            {
                writer.Value(value);
            }
        }

        /// <summary>
        /// Runs the term in the environment the manager holds at call time, so items added or
        /// removed later are seen.
        /// </summary>
        private string Run(string term) => ModuleTests.Run(Manager.Environment, term);

        [Fact]
        public void ItemsArePublishedAsBuiltInsThatReturnTheirData()
        {
            Assert.Equal("6.0", Run("(Data.Count + 1)"));

            var name = Database.Add("Name", UniversalSimpleType.String);
            using (var writer = name.CreateWriter())
            {
                writer.Value("tree");
            }
            Assert.Equal("\"tree\"", Run("Data.Name"));
            Assert.True(Memory.ContainsName("Name"));

            // Set replaces the item with one of a new type. The memory store's entry becomes the
            // new item's DatabaseItem, and Data.Name now adds as a number, 7 + 1 giving 8.0.
            var changed = Database.Set("Name", UniversalSimpleType.Number);
            Write(changed, 7);
            Assert.Equal("8.0", Run("(Data.Name + 1)"));
            Assert.Same(changed.DatabaseItem, Memory["Name"]);

            // Remove gives true for a present name. Afterwards the name is gone from the
            // environment and from memory, and a second Remove gives false.
            Assert.True(Database.Remove("Name"));
            Assert.False(Manager.Environment.GlobalItems.ContainsKey("Data.Name"));
            Assert.False(Memory.ContainsName("Name"));
            Assert.False(Database.Remove("Name"));
        }

        [Fact]
        public void ASetOrRemoveThatBreaksAUserOfTheItemIsRefused()
        {
            // Next uses Data.Count, so retyping Count to String or removing it would break Next.
            // Both throw TransactionException, and the Set message ends by naming Next.
            var page = new EnvironmentManager.Page<ICodedTopElement>(InternalTermSource.Instance, Manager);
            page.Add(LambdaCompiler.CompileAssignment(page.Generator, "Next = (Data.Count + 1)"));
            var environment = Manager.Environment;
            var element = Database["Count"];

            Assert.EndsWith("In 'Next'.", Assert.Throws<TransactionException>(() => Database.Set("Count", UniversalSimpleType.String)).Message);
            Assert.Throws<TransactionException>(() => Database.Remove("Count"));

            // After the refusals, the element, its memory item and the whole environment are the
            // same objects as before, and Next still gives 5 + 1.
            Assert.Same(element, Database["Count"]);
            Assert.Same(element.DatabaseItem, Memory["Count"]);
            Assert.Same(environment, Manager.Environment);
            Assert.Equal("6.0", Run("Next"));
        }

        [Fact]
        public void GetOrAddReturnsAnItemOfTheSameTypeOrAddsOne()
        {
            // GetOrAdd returns the existing item when the type matches and no value when the type
            // differs. For a new name it adds an item that is published as Data.Flag.
            Assert.Same(Database["Count"], LambdaDatabase.GetOrAdd(Database, "Count", UniversalSimpleType.Number, false).Value);
            Assert.False(LambdaDatabase.GetOrAdd(Database, "Count", UniversalSimpleType.String, false).HasValue);

            var added = LambdaDatabase.GetOrAdd(Database, "Flag", UniversalSimpleType.Bool, false).Value;
            Assert.Same(Database["Flag"], added);
            Assert.True(Manager.Environment.GlobalItems.ContainsKey("Data.Flag"));
        }
    }
}
