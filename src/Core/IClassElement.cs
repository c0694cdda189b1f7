using System;
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core
{
    /// <summary>
    /// A class declaration over one type variable. Members pairs each member name with its type
    /// text.
    /// </summary>
    public interface IClassElement : ICodedTopElement
    {
        String Name { get; }
        string TypeVariable { get; }
        IImmutableSet<string> Constraints { get; }
        IMaybe<TypeVersion> Default { get; }

        /// <summary>
        /// Nombre y tipo de los miembros de la clase.
        /// </summary>
        ICountable<INamedPair<String>> Members { get; }
    }
}
