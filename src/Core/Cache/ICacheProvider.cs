/*
 * Looks up cached data by assignment name and wraps the reader in IMaybe, so an absent entry still
 * gives a result.
 */
using Utilities;

namespace TreeLanguage.Core.Cache
{
    public interface ICacheProvider
    {
        IMaybe<IUniversalDataReader> GetReader(string assignmentName);
    }
}
