/*
 * Checks the Utilities library through its observable results: the error monad, unions and maybes,
 * countable sequences and views, the cons list, and a transaction manager. Each test builds small
 * values, runs one group of operations and asserts both what comes back and which callbacks ran,
 * counting calls with local flags and lists. The transaction tests use a private ListManager
 * subclass that records every change list it is given and every completion event. This lets them
 * check when changes are applied, in what order, and what is undone when a transaction fails, is
 * nested or is never committed.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Utilities;
using Xunit;
using Void = Utilities.Void;

namespace TreeLanguage.Tests
{
    public class UtilitiesTests
    {
        [Fact]
        public void ErrorMonadCarriesTheThrownExceptionPastBindAndRethrowsIt()
        {
            // Any exception is caught, not only some kinds.
            var thrown = new Exception("bad");
            // Try keeps the very exception instance that was thrown, so the later assertions
            // compare by reference with Assert.Same.
            var failed = ErrorMonad.Try<int>(() => throw thrown);
            Assert.False(failed.HasValue);
            Assert.Same(thrown, failed.Error);

            var bindCalled = false;
            // A failed monad skips the Bind function entirely, and Select also passes the same
            // error through untouched.
            var bound = failed.Bind(v => { bindCalled = true; return ErrorMonad.Unit(v.ToString()); }).Select(s => s.Length);
            Assert.False(bindCalled);
            Assert.Same(thrown, bound.Error);
            // ResultOrThrow, Value and Assert all rethrow the stored exception itself, not a
            // wrapper around it.
            Assert.Same(thrown, Assert.Throws<Exception>(() => bound.ResultOrThrow()));
            Assert.Same(thrown, Assert.Throws<Exception>(() => bound.Value));
            Assert.Same(thrown, Assert.Throws<Exception>(() => bound.Assert()));

            // Traced: Try gives 20, Bind adds 1 to get 21, and Select doubles it to 42.
            Assert.Equal(42, ErrorMonad.Try(() => 20).Bind(v => ErrorMonad.Unit(v + 1)).Select(v => v * 2).ResultOrThrow());
            // Or receives the stored error and returns a replacement monad, so a failure can be
            // turned back into a value.
            Assert.Equal(7, failed.Or(error => ErrorMonad.Unit(error == thrown ? 7 : 0)).ResultOrThrow());
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void UnionsMaybesAndErrorMonadsBranchOnTheirCase(bool hasValue)
        {
            var error = new InvalidOperationException("failed");
            // The union's second side holds a string here, not an exception.
            var union = hasValue ? Union.Unit<int, string>(5) : Union.Error<int, string>("other");
            var maybe = hasValue ? Maybe.Just(5) : Maybe.Nothing<int>();
            var result = hasValue ? ErrorMonad.Unit(5) : ErrorMonad.Error<int>(error);

            Assert.Equal(hasValue ? "value 5" : "error other", union.Leave(a => "value " + a, b => "error " + b));
            // Select changes only the value side: 5 becomes 6, while the error "other" passes
            // through as it is.
            Assert.Equal(hasValue ? "6" : "other", union.Select(a => a + 1).Leave(a => a.ToString(), b => b));
            Assert.Equal(hasValue ? 5 : -1, maybe.Else(-1));
            Assert.Equal(hasValue ? 5 : -2, result.Else(() => -2));

            var ran = new List<string>();
            // Do runs exactly one of its two callbacks, so the list ends with a single entry.
            result.Do(v => ran.Add("value " + v), e => ran.Add(e.Message));
            Assert.Equal(new[] { hasValue ? "value 5" : "failed" }, ran);

            // Select2 maps only the error side: a maybe's Void becomes an exception.
            var converted = ErrorMonad.ToError<int>(maybe.Select2<int, Void, Exception>(_ => error));
            // The converted monad has a value exactly when the maybe had one.
            Assert.Equal(hasValue, converted.HasValue);
            Assert.Equal(hasValue ? "5" : "failed", converted.Leave(v => v.ToString(), e => e.Message));

            // Read through a covariant view, as callers do with IMaybe<derived>.
            IUnion<object, Void> view = hasValue ? Maybe.Just("text") : Maybe.Nothing<string>();
            // ElseNull gives the value or, for an empty maybe, null.
            Assert.Equal(hasValue ? "text" : null, view.ElseNull());
        }

        [Fact]
        public void MaybeSequenceIsAllOrNothingAndPurgeDropsTheNothings()
        {
            var complete = new[] { Maybe.Just(1), Maybe.Just(2) };
            var withGap = new[] { Maybe.Just(1), Maybe.Nothing<int>(), Maybe.Just(3) };

            // Sequence gives one maybe holding every value in order, but only when all the inputs
            // have a value.
            Assert.Equal(new[] { 1, 2 }, complete.Sequence().Value);
            Assert.False(withGap.Sequence().HasValue);
            // Purge keeps the values in their order and skips the empty items, so [1, _, 3] gives
            // [1, 3].
            Assert.Equal(new[] { 1, 3 }, withGap.Purge());
        }

        [Fact]
        public void MaybeSwitchPicksTheFirstCaseWithAValue()
        {
            var tried = new List<string>();
            Func<int, IMaybe<string>> none = v => { tried.Add("none"); return Maybe.Nothing<string>(); };
            Func<int, IMaybe<string>> some = v => { tried.Add("some"); return Maybe.Just("some " + v); };
            Func<int, IMaybe<string>> later = v => { tried.Add("later"); return Maybe.Just("later"); };

            Assert.Equal("some 5", Maybe.Just(5).Switch(none, some, later).Value);
            // The cases are tried in order and trying stops at the first one with a value, so
            // "later" is never called.
            Assert.Equal(new[] { "none", "some" }, tried);

            tried.Clear();
            Assert.False(Maybe.Nothing<int>().Switch(none, some, later).HasValue);
            // On an empty maybe no case function runs at all.
            Assert.Empty(tried);
        }

        [Fact]
        public void CountableEditsReturnNewSequencesAndLeaveTheSourceAlone()
        {
            var source = Countable.Units("a", "b", "c");

            Assert.Equal(new[] { "a", "c" }, source.RemovedAt(1));
            Assert.Equal(new[] { "a", "x", "b", "c" }, source.InsertedAt(1, "x"));
            Assert.Equal(new[] { "a", "b", "x" }, source.ReplacedAt(2, "x"));
            // Step with true swaps an item with the one after it, and with false swaps it with the
            // one before it: Step(0, true) gives b a c and Step(2, false) gives a c b.
            Assert.Equal(new[] { "b", "a", "c" }, source.Step(0, true));
            Assert.Equal(new[] { "a", "c", "b" }, source.Step(2, false));
            // Every edit above returned a new sequence, so the source still reads a, b, c.
            Assert.Equal(new[] { "a", "b", "c" }, source);
            // The last item has nothing after it to swap with.
            Assert.Throws<ArgumentOutOfRangeException>(() => source.Step(2, true));
        }

        [Fact]
        public void CountableSegmentTakesOffsetAndCount()
        {
            // "(Func a b c), Segment(1, 2) gives a and b"
            var members = Countable.Units("Func", "a", "b", "c");

            Assert.Equal(new[] { "a", "b" }, members.Segment(1, 2));
            Assert.Equal(new[] { "a", "b", "c" }, members.Segment(1));
            // An offset equal to Count is allowed when the count is zero.
            Assert.Empty(members.Segment(4, 0));
            // Offset 3 plus count 2 reaches index 5, past the four members.
            Assert.Throws<ArgumentOutOfRangeException>(() => members.Segment(3, 2));
            // The segment checks its own count, so index 2 throws even though the source has an
            // item at that position.
            Assert.Throws<ArgumentOutOfRangeException>(() => members.Segment(1, 2)[2]);
        }

        [Fact]
        public void ReverseAndAsCountableAreLiveViews()
        {
            var list = new List<int> { 1, 2 };
            var view = list.AsCountable();
            var reversed = view.Reverse();

            // The item is added after both views were made.
            list.Add(3);

            Assert.Equal(3, view.Count);
            Assert.Equal(new[] { 1, 2, 3 }, view);
            // The reversed view maps index 0 onto the source's last item, so it also sees the new
            // 3.
            Assert.Equal(3, reversed[0]);
            Assert.Equal(new[] { 3, 2, 1 }, reversed);
        }

        [Fact]
        public void ZipAndCacheStopsAtTheShorterListAndComputesEachItemOnce()
        {
            var calls = 0;
            // The result has as many items as the shorter input, here two, and the counter shows
            // how often the function is called.
            var zipped = Countable.Units(1, 2, 3).ZipAndCache(Countable.Units("a", "b"), (n, s) => { calls++; return s + n; });

            Assert.Equal(2, zipped.Count);
            Assert.Equal(new[] { "a1", "b2" }, zipped);
            Assert.Equal("b2", zipped[1]);
            // Reading zipped[1] again after enumerating reuses the cached result, so the function
            // ran only once per item.
            Assert.Equal(2, calls);
        }

        [Fact]
        public void LinkedListConsReadAppendAndIndexOf()
        {
            // Both forms of Cons put the single value at the head: 1 goes before [2], then 0
            // before [1, 2].
            var list = 1.Cons(LinkedList.Unit(2)).Cons(0);

            Assert.Equal(new[] { 0, 1, 2 }, list);
            Assert.Equal("0 then 2 more", list.Read((head, tail) => head + " then " + tail.Count() + " more", "empty"));
            // This Read overload takes a function for the empty case instead of a plain value.
            Assert.Equal("empty", LinkedList.Empty<int>().Read((head, tail) => "cons", () => "empty"));
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, list.Append(new[] { 3, 4 }));
            // IndexOf counts from zero and gives -1 when the value is missing.
            Assert.Equal(2, list.IndexOf(2));
            Assert.Equal(-1, list.IndexOf(5));
        }

        [Fact]
        public void HeadAndTailOfAnEmptyListThrow()
        {
            // Both the cons list and the view over a countable end in an empty list.
            foreach (var empty in new[] { LinkedList.Empty<int>(), Countable.Units(1).AsLinkedList().Tail })
            {
                Assert.True(empty.IsEmpty);
                Assert.Empty(empty);
                Assert.Throws<InvalidOperationException>(() => empty.Head);
                Assert.Throws<InvalidOperationException>(() => empty.Tail);
            }
        }

        /// <summary>
        /// Keeps a list of strings; a change "bad" fails after the changes before it were applied,
        /// and the subclass then undoes them, as the environment manager does.
        /// </summary>
        private sealed class ListManager : TransactionManager<string>
        {
            /// <summary>
            /// The state the change lists build up.
            /// </summary>
            public readonly List<string> Items = new List<string>();
            /// <summary>
            /// Each change list passed to ApplyChangeList, recorded even when applying it fails, so
            /// tests can count applications.
            /// </summary>
            public readonly List<IImmutableList<string>> Applied = new List<IImmutableList<string>>();
            /// <summary>
            /// The committed flag of each TransactionComplete event, in order.
            /// </summary>
            public readonly List<bool> Completions = new List<bool>();

            public ListManager()
            {
                TransactionComplete += (sender, committed) => Completions.Add(committed);
            }

            protected override void ApplyChangeList(IImmutableList<string> changeList)
            {
                Applied.Add(changeList);
                // A copy of the items before this list, kept so a failure can restore them.
                var original = Items.ToList();
                try
                {
                    foreach (var change in changeList)
                    {
                        if (change == "bad")
                            throw new ArgumentException("bad change");
                        Items.Add(change);
                    }
                }
                catch
                {
                    // Restores the earlier items and rethrows, so the manager still sees the
                    // failure while nothing from the list stays applied.
                    Items.Clear();
                    Items.AddRange(original);
                    throw;
                }
            }
        }

        [Fact]
        public void ACommittedTransactionAppliesItsChangesOnceInOrder()
        {
            var manager = new ListManager();
            var events = new List<string>();
            using (var transaction = manager.CreateTransaction(new TransactionHandlers { Committed = () => events.Add("committed"), RolledBack = () => events.Add("rolled back") }))
            {
                manager.AddChange("a");
                manager.AddChanges(new[] { "b", "c" });
                Assert.True(manager.InTransaction);
                // Changes only queue up inside a transaction; none are applied before the commit.
                Assert.Empty(manager.Applied);
                transaction.Commit();
            }

            // The three queued changes arrive as one list, applied once, in the order they were
            // added.
            Assert.Equal(new[] { "a", "b", "c" }, Assert.Single(manager.Applied));
            Assert.Equal(new[] { "a", "b", "c" }, manager.Items);
            Assert.Equal(new[] { "committed" }, events);
            Assert.Equal(new[] { true }, manager.Completions);
            Assert.False(manager.InTransaction);

            // Outside a transaction a change is applied at once, in a transaction of its own.
            manager.AddChange("d");
            Assert.Equal(new[] { "a", "b", "c", "d" }, manager.Items);
            // The lone change gives a second completion event, also committed.
            Assert.Equal(new[] { true, true }, manager.Completions);
        }

        [Fact]
        public void AFailingTransactionRollsBackAndThePendingChangesAreDropped()
        {
            var manager = new ListManager();
            var events = new List<string>();
            var handlers = new TransactionHandlers { Committed = () => events.Add("committed"), RolledBack = () => events.Add("rolled back") };

            // The subclass fails part-way and undoes its own changes; the exception propagates.
            var thrown = Assert.Throws<ArgumentException>(() => manager.PerformTransaction(() =>
            {
                // The nested transaction commits, but its handlers still hear the outcome of the
                // outer one, which rolls back.
                manager.CreateTransaction(handlers).Commit();
                manager.AddChanges(new[] { "a", "bad", "c" });
            }));
            Assert.Equal("bad change", thrown.Message);
            // Empty because the subclass undid "a" after "bad" failed.
            Assert.Empty(manager.Items);
            Assert.Equal(new[] { "rolled back" }, events);
            Assert.Equal(new[] { false }, manager.Completions);
            Assert.False(manager.InTransaction);

            // A body that throws is rolled back without anything being applied.
            var bodyError = new InvalidOperationException("body");
            Assert.Same(bodyError, Assert.Throws<InvalidOperationException>(() => manager.PerformTransaction(() =>
            {
                manager.AddChange("x");
                throw bodyError;
            })));
            // Still only the earlier failing list: a body that throws never reaches
            // ApplyChangeList.
            Assert.Single(manager.Applied);
            Assert.Equal(new[] { false, false }, manager.Completions);

            // Nothing queued by the failed transactions comes back later.
            manager.AddChange("y");
            // The items are just "y"; neither "a", "c" nor "x" from the failed transactions is
            // applied.
            Assert.Equal(new[] { "y" }, manager.Items);
        }

        [Fact]
        public void ANestedTransactionJoinsTheOuterOne()
        {
            var manager = new ListManager();
            manager.PerformTransaction(() =>
            {
                manager.AddChange("outer");
                manager.PerformTransaction(() => manager.AddChange("inner"));
                Assert.Empty(manager.Applied);
                Assert.Empty(manager.Completions);
            });
            // The inner change waits for the outer transaction and is applied in the same single
            // list after "outer".
            Assert.Equal(new[] { "outer", "inner" }, Assert.Single(manager.Applied));
            Assert.Equal(new[] { true }, manager.Completions);

            // An inner transaction that ends without a commit dooms the outer one.
            var doomed = new ListManager();
            Assert.Throws<InvalidOperationException>(() => doomed.PerformTransaction(() =>
            {
                doomed.AddChange("a");
                // Disposing a transaction without a commit marks the whole outer transaction as
                // failed.
                doomed.CreateTransaction().Dispose();
            }));
            // Nothing is applied, and the outer transaction reports one completion that was not
            // committed.
            Assert.Empty(doomed.Applied);
            Assert.Equal(new[] { false }, doomed.Completions);
        }
    }
}
