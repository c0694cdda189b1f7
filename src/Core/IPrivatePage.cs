/*
 * Takes a batch of set changes over top elements and applies them in one call.
 */
using TreeLanguage.Utils;
using Utilities;

namespace TreeLanguage.Core
{
    public interface IPrivatePage
    {
        void ApplyChanges(IImmutableCollection<ISetChangeInfo<ITopElement>> changes);
    }
}
