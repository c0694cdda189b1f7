using System;

namespace TreeLanguage.Core.Cache
{
    /// <summary>
    /// Start and End calls must pair up. Within an object, PropertyName or PropertyIndex comes
    /// before each value; within an array, the values follow one another. The writer is disposable,
    /// so dispose it when writing ends.
    /// </summary>
    public interface IUniversalDataWriter : IDisposable
    {
        UniversalType Type { get; }
        void StartObject();
        void EndObject();
        void StartArray();
        void EndArray();
        void PropertyName(string name);
        void PropertyIndex(int index);
        void Value(bool value);
        void Value(double value);
        void Value(string value);
        void Null();

        /// <summary>
        /// Clone returns a separate writer for writing the same target type independently.
        /// </summary>
        IUniversalDataWriter Clone();
    }
}
