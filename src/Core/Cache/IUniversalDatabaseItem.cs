/*
 * One named stored entry with its UniversalType, written through CreateWriter and read back
 * through CreateReader.
 */
using System;

namespace TreeLanguage.Core.Cache
{
    public interface IUniversalDatabaseItem
    {
        String Name { get; }
        UniversalType UniversalType { get; }

        IUniversalDataWriter CreateWriter();

        IUniversalDataReader CreateReader();
    }
}
