namespace TreeLanguage.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Utilities;

    /// <summary>
    /// Extensions for <see cref="ISourced"/> objects.
    /// </summary>
    public static class Sourced
    {
        /// <summary>
        /// Retrieves the stack source precedence of an ISourced object. Tries to return <see cref="Int32.MinValue"/> for null arguments, objects without a source, or objects with a null source.
        /// </summary>
        /// <param name="sourced">
        /// The object to inspect.
        /// </param>
        /// <returns>
        /// The precendence.
        /// </returns>
        public static
            Int32
            SourcePrecedence(this ISourced sourced)
        {
            // This gives Int32.MinValue when the source or its precedence is null, so any real
            // precedence wins. A null sourced object throws, since only Source is null-checked.
            return sourced.Source?.Precedence ?? Int32.MinValue;
        }

    }

    /// <summary>
    /// An item on the stack consisting of the next IStackAction to run as well as an optional ISourced object.
    /// </summary>
    public class StackItem :
        ISourced
    {
        /// <summary>
        /// Instantiates this object.
        /// </summary>
        /// <param name="action">
        /// The next action to run in the stack monad.
        /// </param>
        /// <param name="source">
        /// The ISourced object associated with this action.
        /// </param>
        public StackItem(
            IStackAction action,
            IStackActionSource source)
        {
            this.Action = action;
            this.Source = source;
        }

        /// <summary>
        /// The next action to run in the stack monad.
        /// </summary>
        public
            IStackAction Action
        {
            get;
        }

        /// <summary>
        /// The object associated with the action.
        /// </summary>
        public
            IStackActionSource Source
        {
            get;
        }
    }

    /// <summary>
    /// Stack used to keep track of the next StackAction to evaluate. The list has built-in functionality for comprehending <see cref="ISourced"/> objects when assigning and removing items from the stack.
    /// Each individual operation is atomic in that only one operation can occur at a time per object. Operations involving combinations of objects are not atomic.
    /// </summary>
    public class ActionStack :
        ICountable<StackItem>,
        IIndexable<StackItem>
    {
        private readonly List<StackItem> List = new List<StackItem>();
        /// <summary>
        /// This is a reversed view over the live list, built once, so index 0 and enumeration start
        /// from the top.
        /// </summary>
        private readonly ICountable<StackItem> Reversed;

        private
            Int32
            CurrentIndex
        {
            get
            {
                // This is -1 when the list is empty, so Peek, Pop and ReplaceTop on an empty stack
                // throw ArgumentOutOfRangeException.
                return this.List.Count - 1;
            }
        }

        /// <summary>
        /// Indexes the stack starting with element 0 as the item on top of the stack.
        /// </summary>
        /// <param name="index">
        /// The index to retrieve.
        /// </param>
        /// <returns>
        /// The value at index.
        /// </returns>
        public
            StackItem
            this[Int32 index]
        {
            get
            {
                // Index 0 is the top. For example, with three items index 2 is the bottom, which
                // is the final action during a run.
                return this.Reversed[index];
            }
        }

        /// <summary>
        /// Determines how many items are currently on the stack.
        /// </summary>
        public
            Int32
            Count
        {
            get
            {
                return this.List.Count;
            }
        }

        /// <summary>
        /// Instantiates this object.
        /// </summary>
        public ActionStack()
        {
            // The view is built once over the same list and reflects later pushes and pops.
            this.Reversed = this.List.AsCountable().Reverse();
        }

        /// <summary>
        /// Replaces the item on top of the stack with a new action.
        /// The source from the original StackItem object is preserved if the new StackSource does contain one.
        /// If Source does contain a StackSource, the one with higher precedence is kept.
        /// </summary>
        /// <param name="newAction">
        /// The action to place on top of the stack.
        /// </param>
        public
            void
            ReplaceTop(IStackAction newAction)
        {
            var item = this.List[this.CurrentIndex];
            // The item's source is kept unless the new action's source has higher precedence. On a
            // tie the new action wins, because the comparison is strict.
            this.List[this.CurrentIndex] = new StackItem(newAction, SortByPrecedence(item, newAction).Source);
        }

        private static
            ISourced
            SortByPrecedence(ISourced oldItem, ISourced newItem)
        {
            // Strict greater-than, so equal precedence picks the new item.
            return oldItem.SourcePrecedence() > newItem.SourcePrecedence() ? oldItem : newItem;
        }

        /// <summary>
        /// Places an action on top of the stack.
        /// </summary>
        /// <param name="action">
        /// The action to place on top of the stack.
        /// </param>
        public
            void
            Push(IStackAction action)
        {
            // The item takes the action's own source. Precedence comparison happens only on
            // ReplaceTop.
            this.List.Add(new StackItem(action, action.Source));
        }

        /// <summary>
        /// Removes and returns the action on top of the stack.
        /// </summary>
        /// <returns>
        /// The item on top of the stack (before removal).
        /// </returns>
        public
            StackItem
            Pop()
        {
            var result = this.List[this.CurrentIndex];
            // Removing the last element does not shift the other elements.
            this.List.RemoveAt(this.CurrentIndex);
            return result;
        }

        /// <summary>
        /// Checks but does not remove the item on top of the stack.
        /// </summary>
        /// <returns>
        /// The item on top of the stack (leaving it in place).
        /// </returns>
        public
            StackItem
            Peek()
        {
            return this.List[this.CurrentIndex];
        }

        /// <summary>
        /// Iterates from the last added item to the first added item.
        /// </summary>
        /// <returns>
        /// A reverse-order enumerator.
        /// </returns>
        public
            IEnumerator<StackItem>
            GetEnumerator()
        {
            // Enumerating while the stack changes can throw, as with any List enumeration.
            return this.Reversed.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.Reversed.GetEnumerator();
        }
    }
}
