/*
 * Serialized form of a coded element, which rebuilds the element through the generator it is
 * given.
 */
using TreeLanguage.Core;
using TreeLanguage.Core.TypeChecking;

namespace TreeLanguage.Serialization
{
    public interface ISerializableCodedElement
    {
        ICodedElement Deserialize(ICodedElementGenerator generator);
    }
}
