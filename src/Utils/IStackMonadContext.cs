/*
 * Hooks that are awaited before switching to running or to editing.
 */
using System.Threading.Tasks;

namespace TreeLanguage.Utils
{
    public interface IStackMonadContext
    {
        Task PrepareForExecution();
        Task PrepareForEdition();
    }
}
