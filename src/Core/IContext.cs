/*
 * Stack monad context that also provides a logger.
 */
using TreeLanguage.Utils;

namespace TreeLanguage.Core
{
    public interface IContext : IStackMonadContext
    {
        Utilities.IThreadLogger Logger { get; }
    }
}
