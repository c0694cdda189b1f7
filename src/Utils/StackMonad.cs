/*
 * Provides combinators that build trees of IStackAction objects without running them. Fail, Empty
 * and Complete make leaf actions, and Replace builds deferred ones that can read the abort token
 * and TaskContext at run time. Continue and AsyncContinue chain actions through Continuation
 * objects, on which Select, SelectMany, Where, Catch, Finally and the list helpers are layered.
 * Work happens only when one of the Run methods hands the root action to a StackMonadRunner or
 * AsyncStackMonadRunner, which drives the actions on an ActionStack.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using Utilities;
using static Utilities.LinkedList;
namespace TreeLanguage.Utils
{
    public static class StackMonad
    {
        /// <summary>
        /// Builds the error action immediately from an existing StackError.
        /// </summary>
        public static IStackAction<T> Fail<T>(StackError stackError, IStackActionSource source = null) => new Error<T>(stackError, source);
        /// <summary>
        /// Deferred through Replace so the StackError can be built with the TaskContext, which
        /// exists only at run time; source goes to the inner Error, not the replacement.
        /// </summary>
        public static IStackAction<T> Fail<T>(Exception exception, IStackActionSource source = null) => Replace<T>((ct,tc) => Fail<T>(new StackError(tc, exception), source));
        public static IStackAction<T> Empty<T>(IStackActionSource source = null) => new Empty<T>(source);
        public static IStackAction<T> Complete<T>(T value,IStackActionSource source) => new Completion<T>(value, source);
        public static IStackAction<T> Complete<T>(T value) => new Completion<T>(value);
        public static IStackAction<object> GetContext(IStackActionSource source = null) => Replace((abortToken,taskContext) => Complete(taskContext.UserContext));
        /// <summary>
        /// The cast to T happens when the action runs, not when it is built.
        /// </summary>
        public static IStackAction<T> GetContext<T>(IStackActionSource source = null) where T : IStackMonadContext => Replace((abortToken, taskContext) => Complete((T)taskContext.UserContext));
        public static IStackAction<TaskContext> GetTaskContext(IStackActionSource source = null) => Replace((abortToken, taskContext) => Complete(taskContext));
        /// <summary>
        /// getValue is called now, while the action is being built; an exception it throws becomes
        /// a deferred failure instead of propagating.
        /// </summary>
        public static IStackAction<T> CompleteOrFail<T>(Func<T> getValue, IStackActionSource source = null)
        {
            try { return Complete(getValue()); }
            catch (Exception exception) { return Fail<T>(exception); }
        }

        /// <summary>
        /// Catches only exceptions thrown while building the action, not those thrown later while
        /// it runs.
        /// </summary>
        public static IStackAction<T> Try<T>(Func<IStackAction<T>> getValue)
        {
            try { return getValue(); }
            catch (Exception exception) { return Fail<T>(exception); }
        }

        public static IStackAction<T> AsyncContinue<S, T>(this IStackAction<S> monadBase, Func<S, Task<IStackAction<T>>> getRight, IStackActionSource source = null) => new AsyncContinuation<S, T>(monadBase, getRight, source);
        /// <summary>
        /// The overloads differ only in which handlers are given; missing ones default to
        /// propagating empty results and errors unchanged.
        /// </summary>
        public static IStackAction<T> Continue<S, T>(this IStackAction<S> monadBase, Func<S, IStackAction<T>> getRight, Func<IStackAction<T>> ifNull, Func<StackError, IStackAction<T>> ifError, IStackActionSource source = null) => new Continuation<S, T>(monadBase, getRight, ifNull, ifError, source, null);
        public static IStackAction<T> Continue<S, T>(this IStackAction<S> monadBase, Func<S, IStackAction<T>> getRight, Func<StackError, IStackAction<T>> ifError, IStackActionSource source = null) => new Continuation<S, T>(monadBase, getRight, ifError, source);
        public static IStackAction<T> Continue<S, T>(this IStackAction<S> monadBase, Func<S, IStackAction<T>> getRight, Func<IStackAction<T>> ifnull, IStackActionSource source = null) => new Continuation<S, T>(monadBase, getRight, ifnull, source);
        public static IStackAction<T> Continue<S, T>(this IStackAction<S> monadBase, Func<S, IStackAction<T>> getRight, IStackActionSource source = null) => new Continuation<S, T>(monadBase, getRight, source);


        
        /// <summary>
        /// Supports two from clauses in query syntax: source runs, then middleSelector(s), then
        /// resultSelector combines both values; an empty result or error from either step takes the
        /// default paths.
        /// </summary>
        public static IStackAction<T> SelectMany<S,M, T>(this IStackAction<S> source,
             Func<S, IStackAction<M>> middleSelector,
             Func<S,M, T> resultSelector) 
            => source.Continue(s => middleSelector(s).Select(m => resultSelector(s, m)));

        /// <summary>
        /// A false predicate yields Empty, so the rest of a query takes the empty path instead of
        /// failing.
        /// </summary>
        public static IStackAction<T> Where<T>(this IStackAction<T> source, Func<T, bool> predicate) =>
                source.Continue(s => predicate(s) ? Complete(s) : Empty<T>());           

        public static IStackAction<T> Select<S, T>(this IStackAction<S> monadBase, Func<S, T> selector, IStackActionSource source = null) => monadBase.Continue<S, T>(value => Complete(selector(value)), source);
        public static IStackAction<T> AsyncSelect<S, T>(this IStackAction<S> monadBase, Func<S, Task<T>> selector, IStackActionSource source = null) => monadBase.AsyncContinue<S, T>(async value => Complete(await selector(value)), source);
        /// <summary>
        /// The cast runs inside the continuation when the value arrives, not when the action is
        /// built.
        /// </summary>
        public static IStackAction<T> Cast<T>(this IStackAction<object> monadBase) => Select(monadBase, o => (T)o);
        public static IStackAction<T> Catch<T>(this IStackAction<T> source, Func<StackError, IStackAction<T>> catcher, IStackActionSource actionSource = null)
        {
            // Values pass through unchanged via Complete; empty results keep the default Empty;
            // only errors reach catcher.
            return new Continuation<T, T>(source, Complete, catcher, actionSource);
        }
        public static IStackAction<T> CatchAll<T>(this IStackAction<T> source, Func<IStackAction<T>> catcher, IStackActionSource actionSource = null)
        {
            // The same catcher handles both empty results and errors, while values pass through.
            return new Continuation<T, T>(source, Complete, catcher, error => catcher(), actionSource, null);
        }
        public static IStackAction<T> Finally<S,T>(this IStackAction<S> source, Func<IStackAction<T>> catchAll, IStackActionSource actionSource = null)
        {
            // The source value is discarded, and catchAll supplies the result whatever the
            // outcome, so the result type can differ from the source's.
            return new Continuation<S, T>(source, val => catchAll(), catchAll, error => catchAll(), actionSource, null);
        }
        /// <summary>
        /// The value is cast to VTo before getRight sees it, while the result type stays T.
        /// </summary>
        public static IStackAction<T> CastContinue<T, VTo>(this IStackAction<T> monadBase, Func<VTo, IStackAction<T>> getRight, IStackActionSource source = null) where VTo : T
            => new Continuation<T, T>(monadBase, val => getRight((VTo)val), source);


        // run over the whole list and reduce it
        public static IStackAction<T> Aggregate<S, T>(this ILinkedList<IStackAction<S>> getLefts, T seed, Func<T, S, T> aggregator)
        {
            // The recursion happens inside each continuation, so element N+1 is only reached after
            // element N yields a value. Example: actions yielding 1 and 2, seed 0 and addition
            // lead to 0+1, then 1+2, then Complete(3). An empty result or error in any element
            // stops the chain through the default handlers.
            return !getLefts.IsEmpty ?
                getLefts.Head.Continue(head => getLefts.Tail.Aggregate(aggregator(seed, head), aggregator)) :
                Complete(seed);
        }

        // run over the whole list and reduce it, cast to type if type of value on result is given by caller
        public static IStackAction<T> CastAggregate<T, VTo>(this ILinkedList<IStackAction<T>> getLefts, VTo seed, Func<VTo, T, VTo> aggregator, Func<VTo, IStackAction<T>> getRight, IStackActionSource source = null)
        {
            // Like Aggregate, but the final seed is given to getRight instead of being completed
            // directly.
            return !getLefts.IsEmpty ?
                getLefts.Head.Continue(head => getLefts.Tail.CastAggregate(aggregator(seed, head), aggregator, getRight, source)) :
                getRight(seed);
        }


        /// <summary>
        /// Runs the actions head first and conses each value onto the sequenced tail. Example:
        /// actions yielding 1 then 2 give 1.Cons(2.Cons(empty)), which is the list [1, 2] in the
        /// original order.
        /// </summary>
        public static IStackAction<ILinkedList<T>> Sequence<T>(this ILinkedList<IStackAction<T>> list) =>
            LinkedList.Read(list,
                (head, tail) =>
                    head.Continue(h => tail.Sequence().Select(t => h.Cons(t))),
                () => Complete(LinkedList.Empty<T>()));

        

        // run the reversed list of actions and add value to list before caling get right
        public static IStackAction<T> CastContinueReversed<T, VTo>(this ILinkedList<IStackAction<T>> reversedLefts, Func<ILinkedList<VTo>, IStackAction<T>> getRight, IStackActionSource source = null) where VTo : T
            => reversedLefts.CastAggregate(LinkedList.Empty<VTo>(), (results, val) => ((VTo)val).Cons(results),  linkedList => getRight(linkedList), source);


        /// <summary>
        /// The enumerable is walked only when the replacement runs. Consing each item reverses it,
        /// which CastContinueReversed undoes for the values. A cancelled abort token mid-walk
        /// returns Empty.
        /// </summary>
        public static IStackAction<T> ListCastContinue<T,VTo>(this IEnumerable<IStackAction<T>> lefts, Func<ILinkedList<VTo>, IStackAction<T>> getRight, IStackActionSource source = null) where VTo : T
        {

            return Replace<T>(abortToken =>
            {
                var reversedLefts = LinkedList.Empty<IStackAction<T>>();
                foreach (var thunk in lefts)
                {
                    if(abortToken.IsCancellationRequested) { return Empty<T>(); }
                    reversedLefts = thunk.Cons(reversedLefts);
                }

                return reversedLefts.CastContinueReversed<T, VTo>(getRight, null);
            }, source);
        }
        /// <summary>
        /// The same as ListCastContinue with no cast, since VTo equals T.
        /// </summary>
        public static IStackAction<T> ListContinue<T>(this IEnumerable<IStackAction<T>> getLefts, Func<ILinkedList<T>, IStackAction<T>> getRight, IStackActionSource source = null) => getLefts.ListCastContinue<T, T>(getRight, source);

        // Perform some action on a stack action but return the completion,
        // essentially perform the action and return the completion
        // when evaluated
        public static IStackAction<T> Do<T>(this IStackAction<T> stackAction, Action<T> action) =>
            stackAction.Continue(
                t =>
                {
                    action(t);
                    return Complete(t);
                },
                (StackError err) => Fail<T>(err));

        /// <summary>
        /// The action runs on all three paths before the original outcome is passed on unchanged.
        /// </summary>
        public static IStackAction<T> Finally<T>(this IStackAction<T> stackAction,Action action, IStackActionSource source = null) =>
            stackAction.Continue(
                (T value) =>
                {
                    action();
                    return Complete(value);
                },
                () => { action(); return Empty<T>(); },
                (StackError err) => { action(); return Fail<T>(err); },
                source
                );

        



        #region Actions

        /// <summary>
        /// The lambda-based overloads build a LazyReplacement that calls the function at run time.
        /// The IStackAction overload builds an EagerReplacement around an already built action.
        /// </summary>
        public static IStackAction<T> AsyncReplace<T>(Func<CancellationToken, TaskContext, Task<IStackAction<T>>> getReplacement, IStackActionSource source = null) =>
            new AsyncReplacement<T>(getReplacement, source, false);
        public static IStackAction<T> Replace<T>(Func<CancellationToken, TaskContext, IStackAction<T>> getReplacement, IStackActionSource source = null) =>
            new LazyReplacement<T>(getReplacement, source, false);
        public static IStackAction<T> Replace<T>(Func<CancellationToken, IStackAction<T>> getReplacement, IStackActionSource source = null) =>
            new LazyReplacement<T>((abortToken,taskContext) => getReplacement(abortToken), source, false);
        public static IStackAction<T> Replace<T>(Func<IStackAction<T>> getReplacement, IStackActionSource source = null) =>
            new LazyReplacement<T>((abortToken, taskContext) => getReplacement(), source, false);
        public static IStackAction<T> Replace<T>(IStackAction<T> replacement, IStackActionSource source = null) =>
            new EagerReplacement<T>(replacement, source, false);

        /// <summary>
        /// Runs each thunk in order, discards its value, and then yields result; an empty result or
        /// error from a thunk ends the chain early through the default handlers.
        /// </summary>
        public static IStackAction<T> Consume<T>(this ILinkedList<IStackAction<T>> thunks, IStackAction<T> result) => 
            LinkedList.Read(thunks, (head, tail) => Continue(head, _ => tail.Consume(result)), () => result);

        public static IStackAction<T> Consume<T>(this IEnumerable<IStackAction<T>> thunks, IStackAction<T> result) => LinkedList.FromEnumerable(thunks).Consume(result);

        /// <summary>
        /// Differs from Replace by adding an extra Replace layer and passing true as the last
        /// constructor argument.
        /// </summary>
        public static IStackAction<T> Pause<T>(this IStackAction<T> replacement, IStackActionSource source = null) =>
            new EagerReplacement<T>(Replace(replacement), source, true);
        public static IStackAction<T> Pause<T>(this Func<IStackAction<T>> getReplacement, IStackActionSource source = null) =>
            new LazyReplacement<T>((abortToken, taskContext) => Replace(getReplacement, source), source, true);

        #endregion
        #region Extensions
        #region Monad Extensions
        /// <summary>
        /// An action that is already memoized is returned as is. Each call otherwise creates a new,
        /// separate cache, so keep and reuse the returned object rather than calling Memoize again.
        /// </summary>
        public static IStackAction<T> Memoize<T>(this IStackAction<T> action, IStackActionSource source = null)
        {
            if (action is Memoization<T>) { return action; }
            else return new Memoization<T>(action, source);
        }

        #endregion
        #region Run methods
        // used for running in a test ONLY, DO NOT USE
        // IN PRODUCTION CODE
        public static IErrorMonad<T> RunUnsafe<T>(this IStackAction<T> action, IStackMonadContext context = null)
        {
            using(var runner = new StackMonadRunner<T>())
            {
                return runner.RunAll(action, context, false);
            }
        }

        /// <summary>
        /// Cancelling the token calls runner.Stop. The registration is disposed before the runner,
        /// in reverse order of the using statements.
        /// </summary>
        public static IErrorMonad<T> Run<T>(this IStackAction<T> action, IStackMonadContext context, CancellationToken cancelToken)
        {
            using (var runner = new StackMonadRunner<T>())
            using (cancelToken.Register(runner.Stop))
            {
                return runner.RunAll(action, context, false);
            }
        }

        /// <summary>
        /// Awaiting inside the using blocks keeps the runner and registration alive until
        /// RunAllAsync finishes.
        /// </summary>
        public static async Task<IErrorMonad<T>> RunAsync<T>(this IStackAction<T> action, IStackMonadContext context, CancellationToken cancelToken)
        {
            using (var runner = new StackMonadRunner<T>())
            using (cancelToken.Register(runner.Stop))
            {
                return await runner.RunAllAsync(action, context, false);
            }
        }
        /// <summary>
        /// Uses AsyncStackMonadRunner, whose RunAllAsync takes no third flag argument.
        /// </summary>
        public static async Task<IErrorMonad<T>> RunWithAsyncSupport<T>(this IStackAction<T> action, IStackMonadContext context, CancellationToken cancelToken)
        {
            using (var runner = new AsyncStackMonadRunner<T>())
            using(cancelToken.Register(runner.Stop))
            {
                return await runner.RunAllAsync(action, context);
            }
        }
        #endregion
        #endregion

        #region Exception/Error Handling
        /// <summary>
        /// The type tests run in order and the first match wins: the no-result exception, then
        /// StackMonadException, then any other exception.
        /// </summary>
        public static T ReadException<T>(Exception exception, Func<T> onEmpty, Func<StackMonadException, T> onError, Func<Exception, T> onUnexpected)
        {
            if (exception is StackMonadNoResultException noResultException) return onEmpty();
            else if (exception is StackMonadException stackMonadException) return onError(stackMonadException);
            else return onUnexpected(exception);
        }
        /// <summary>
        /// Adapts the Action callbacks with MakeVoidFunc so the generic overload can be reused.
        /// </summary>
        public static void ReadException(Exception exception, Action onEmpty, Action<StackMonadException> onError, Action<Exception> onUnexpected)
            => ReadException(exception,
                onEmpty.MakeVoidFunc(),
                onError.MakeVoidFunc(),
                onUnexpected.MakeVoidFunc()
                );

        #endregion
    }
}
