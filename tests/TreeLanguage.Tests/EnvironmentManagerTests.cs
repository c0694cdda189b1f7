/*
 * Tests how a page of top-level assignments, built on an EnvironmentManager over the built-in
 * environment, rebuilds the manager's type environment when a transaction commits, and how it
 * leaves everything untouched when a transaction fails. xUnit creates a new class instance for
 * each test, so every test starts with a fresh manager, page and event log. The constructor's
 * handlers record set-change and completion events as short strings, so tests can assert their
 * order and counts. AddSquareAndTwice sets up two definitions that the tests then replace, remove,
 * clone or edit. Results are checked by running terms through ModuleTests.Run against the
 * manager's current environment.
 */
using System.Collections.Generic;
using System.Linq;
using TreeLanguage.Core;
using TreeLanguage.Parsing;
using Utilities;
using Xunit;

namespace TreeLanguage.Tests
{
    public class EnvironmentManagerTests
    {
        private readonly EnvironmentManager Manager = new EnvironmentManager(BuiltInEnvironment.Instance);
        private readonly EnvironmentManager.Page<ICodedTopElement> Page;
        /// <summary>
        /// Events in the order they were raised, each written as a kind plus old-set size and
        /// change count; for example, "manager 0+2" means two changes were applied to an empty set.
        /// </summary>
        private readonly List<string> Events = new List<string>();

        public EnvironmentManagerTests()
        {
            // The page is built here rather than in a field initializer because an initializer
            // cannot refer to the instance field Manager.
            Page = new EnvironmentManager.Page<ICodedTopElement>(InternalTermSource.Instance, Manager);
            Manager.SetChanged += (sender, e) => Events.Add("manager " + e.OldSet.Count + "+" + e.Changes.Count);
            Page.SetChanged += (sender, e) => Events.Add("page " + e.OldSet.Count + "+" + e.Changes.Count);
            Page.TransactionComplete += (sender, committed) => Events.Add("complete " + committed);
        }

        private IAssignmentElement Assignment(string text) => LambdaCompiler.CompileAssignment(Page.Generator, text);

        /// <summary>
        /// Single throws if the name is missing or appears twice, so each lookup also checks that
        /// the page holds exactly one assignment with that name.
        /// </summary>
        private IAssignmentElement Element(string name) => Page.TopElements.OfType<IAssignmentElement>().Single(a => a.Name == name);

        private string Run(string term) => ModuleTests.Run(Manager.Environment, term);

        private void AddSquareAndTwice()
        {
            Page.PerformTransaction(() =>
            {
                Page.Add(Assignment("Square = \\x.(x * x)"));
                Page.Add(Assignment("Twice = \\f x.(f (f x))"));
                // Inside the transaction the added elements are not yet visible; TopElements stays
                // empty until the commit.
                Assert.Empty(Page.TopElements);
            });
        }

        [Fact]
        public void ChangesInATransactionRebuildTheEnvironmentOnCommit()
        {
            AddSquareAndTwice();
            // Twice applies Square two times: Square 3 is 9, and Square 9 is 81.
            Assert.Equal("81.0", Run("(Twice Square 3)"));
            // One commit raises a single manager event and a single page event for both additions,
            // in that order, followed by the completion with True.
            Assert.Equal(new[] { "manager 0+2", "page 0+2", "complete True" }, Events);

            // A Replace outside PerformTransaction takes effect at once; the doubling Square gives
            // 3+3=6, then 6+6=12.
            Page.Replace(Element("Square"), Assignment("Square = \\x.(x + x)"));
            Assert.Equal("12.0", Run("(Twice Square 3)"));

            Page.Remove(Element("Twice"));
            Assert.Equal(new[] { "Square" }, Page.TopElements.Select(e => ((IAssignmentElement)e).Name));
            // Removing Twice also drops it from the environment's globals, and the manager is left
            // with one element.
            Assert.False(Manager.Environment.GlobalItems.ContainsKey("Twice"));
            Assert.Single(Manager);
        }

        [Fact]
        public void AChangeThatFailsToTypeCheckRollsBackTheWholeTransaction()
        {
            AddSquareAndTwice();
            var environment = Manager.Environment;
            var elements = Page.TopElements;
            Events.Clear();

            // Nine calls Square as a function, so replacing Square with a string makes Nine fail
            // to type check, and the whole transaction is refused, including the addition of Nine.
            var error = Assert.Throws<TransactionException>(() => Page.PerformTransaction(() =>
            {
                Page.Add(Assignment("Nine = (Square 3)"));
                Page.Replace(Element("Square"), Assignment("Square = \"no longer a function\""));
            }));
            // The message ends by naming the element that failed to check.
            Assert.EndsWith("In 'Nine'.", error.Message);

            // Assert.Same shows the failed transaction keeps the very same environment and element
            // list objects rather than rebuilt copies.
            Assert.Same(environment, Manager.Environment);
            Assert.Same(elements, Page.TopElements);
            Assert.Equal(2, Manager.Count);
            // A refused transaction raises only the completion event, with False, and no
            // set-change events.
            Assert.Equal(new[] { "complete False" }, Events);
            Assert.Equal("81.0", Run("(Twice Square 3)"));
        }

        [Fact]
        public void ClonesAreTrialCopiesThatLeaveTheOriginalAlone()
        {
            AddSquareAndTwice();
            var environment = Manager.Environment;

            var clone = Manager.Clone(InternalTermSource.Instance);
            clone.Add(Assignment("Nine = (Square 3)"));
            Assert.Equal("9.0", ModuleTests.Run(clone.Environment, "Nine"));
            // The clone accepts Nine but refuses the Replace, because Nine would no longer type
            // check against Square = 1.
            Assert.Throws<TransactionException>(() => clone.Replace(Element("Square"), Assignment("Square = 1")));

            var unconstrained = Manager.CloneUnconstrained(InternalTermSource.Instance);
            // Removing Twice from this copy is accepted and leaves one element in it.
            unconstrained.Remove(Element("Twice"));
            Assert.Single(unconstrained);

            // Neither copy's changes reach the manager or the page.
            Assert.Same(environment, Manager.Environment);
            Assert.Equal(2, Manager.Count);
            Assert.Equal(2, Page.Count);
        }

        [Fact]
        public void ExtensionsEditThePagesElements()
        {
            AddSquareAndTwice();
            Page.Add(Assignment("Nine = (Square 3)"));

            var nine = Element("Nine");
            // In the application (Square 3), argument 0 is the literal 3.
            var three = ((IApplicationTerm)nine.Value).Arguments[0];
            // Swapping that sub-term for 4 gives Square 4 = 16.
            Page.ReplaceCodedElement(nine, three, Page.Generator.Term.CreateNumber(4));
            Assert.Equal("16.0", Run("Nine"));

            // ClearTerm puts a placeholder in place of the value and returns true; a second call
            // on the placeholder returns false.
            Assert.True(Page.ClearTerm(Element("Nine"), Element("Nine").Value));
            Assert.IsAssignableFrom<IPlaceholderTerm>(Element("Nine").Value);
            Assert.False(Page.ClearTerm(Element("Nine"), Element("Nine").Value));

            Page.Replace(Element("Nine"), Assignment("Both = #{a: (Square 2) b: (Twice Square 2)}"));
            // Both refers to Square twice; after the rename, a is Sq 2 = 4 and b is Sq (Sq 2) =
            // 16, and with includeAssignmentName the definition itself is also named Sq.
            Page.ReplaceGlobals("Square", "Sq", includeAssignmentName: true);
            // Names are sorted because the test does not rely on the page's element order.
            Assert.Equal(new[] { "Both", "Sq", "Twice" }, Page.TopElements.Select(e => ((IAssignmentElement)e).Name).OrderBy(n => n));
            Assert.Equal("{\"a\":4.0,\"b\":16.0}", Run("Both"));
        }
    }
}
