/*
 * Reads one node of stored universal data: Type describes the node, scalars come from the Read
 * methods, and properties and array items come back as further readers.
 */
using System;
using Utilities;

namespace TreeLanguage.Core.Cache
{
    public interface IUniversalDataReader
    {
        UniversalType Type { get; }

        string ReadString();
        bool ReadBoolean();
        double ReadNumber();
        IUniversalDataReader ReadProperty(string name);
        ILinkedList<IUniversalDataReader> ReadArray();
    }
}
