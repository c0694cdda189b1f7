/*
 * Typed storage that hands out both a writer and a reader for its data.
 */
using System;

namespace TreeLanguage.Core.Cache
{
    public interface IUniversalStorage
    {
        UniversalType Type { get; }
        IUniversalDataWriter MakeWriter();
        IUniversalDataReader MakeReader();
    }
}
