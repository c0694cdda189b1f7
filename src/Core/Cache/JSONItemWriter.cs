/*
 * Writes a value through a chain of JSONItem cursors. Each call hands the operation to the current
 * item and replaces CurrentItem with the item it returns, so calls must follow the shape of the
 * type, e.g. StartObject, PropertyName, Value, EndObject. After a value, a null, EndObject or
 * EndArray, a returned null item marks the root value as complete, and OnLastItemWritten then runs
 * once for subclasses to react.
 */
using System;
using Utilities;

namespace TreeLanguage.Core.Cache
{
    public class JSONItemWriter : IUniversalDataWriter
    {
        private readonly UniversalType _Type;
        public UniversalType Type {
            get {
                return _Type;
            }
        }

        /// <summary>
        /// Cursor for the next write; it becomes null once the root value has been finished.
        /// </summary>
        JSONItem CurrentItem;
        private JSONItemWriter(UniversalType type, JSONItem member)
        {
            _Type = type;
            CurrentItem = member;
        }

        public JSONItemWriter(JSONItemFactory factory, UniversalType type, string name)
            : this(type, factory.CreateRoot(type, name))
        { }

        /// <summary>
        /// Only the calls that can finish a value check this; starting an object or array or naming
        /// a property never completes the root.
        /// </summary>
        private void ProcessItemWritten() {
            if (CurrentItem == null) {
                OnLastItemWritten();
            }
        }

        public void StartObject()
        {
            CurrentItem = CurrentItem.StartObject();
        }

        public void EndObject()
        {
            CurrentItem = CurrentItem.EndObject();
            ProcessItemWritten();
        }

        public void StartArray()
        {
            CurrentItem = CurrentItem.StartArray();
        }

        public void EndArray()
        {
            CurrentItem = CurrentItem.EndArray();
            ProcessItemWritten();
        }

        public void PropertyName(string name)
        {
            CurrentItem = CurrentItem.PropertyName(name);
        }

        public void PropertyIndex(int index)
        {
            // Maps a property index to its name in the current item's object type, e.g. index 0
            // names the first property. The current item's type must be a UniversalObjectType, or
            // the cast throws.
            var propName = ((UniversalObjectType)CurrentItem.Type)[index].Name;
            PropertyName(propName);
        }

        public void Value(bool value)
        {
            CurrentItem = CurrentItem.WriteValue(value);
            ProcessItemWritten();
        }

        public void Value(double value)
        {
            CurrentItem = CurrentItem.WriteValue(value);
            ProcessItemWritten();
        }

        public void Value(string value)
        {
            CurrentItem = CurrentItem.WriteValue(value);
            ProcessItemWritten();
        }

        public void Null() {
            CurrentItem = CurrentItem.WriteNull();
            ProcessItemWritten();
        }

        /// <summary>
        /// Hook for subclasses, called when the root value is complete; it does nothing here.
        /// </summary>
        protected virtual void OnLastItemWritten()
        {
        }

        /// <summary>
        /// Follows the standard dispose pattern: subclasses release resources in Dispose(bool), and
        /// the finalizer is suppressed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A second writer would share the factory and its output, so their writes would mix into
        /// one output; cloning is therefore refused.
        /// </summary>
        public IUniversalDataWriter Clone() {
            throw new NotSupportedException("Can't clone a JSONItemWriter.");
        }

        protected virtual void Dispose(bool disposing)
        {}
    }
}
