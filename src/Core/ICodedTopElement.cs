/*
 * Marker interface that joins ITopElement and ICodedElement without adding members.
 */
namespace TreeLanguage.Core
{
    public interface ICodedTopElement : ITopElement, ICodedElement
    {
    }
}
