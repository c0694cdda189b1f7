/*
 * Top element that also exposes a read-only string name.
 */
namespace TreeLanguage.Core
{
    public interface INamedTopElement : ITopElement
    {
        string Name { get; }
    }
}
