/*
 * A typed piece of universal data that is read through GetReader.
 */
using System;

namespace TreeLanguage.Core.Cache
{
    public interface IUniversalObject
    {
        UniversalType Type { get; }
        IUniversalDataReader GetReader();
    }
}
