/*
 * Empty marker interface that declares no members.
 */
namespace TreeLanguage.Core
{
    public interface ITypedElement
    {
    }
}
