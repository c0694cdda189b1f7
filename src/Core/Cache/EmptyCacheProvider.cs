/*
 * Cache provider with one shared instance and no cached data: every GetReader call returns
 * Nothing, whatever the name.
 */
using Utilities;

namespace TreeLanguage.Core.Cache
{
	public class EmptyCacheProvider : ICacheProvider
	{
		public static readonly EmptyCacheProvider Instance = new EmptyCacheProvider();
		private EmptyCacheProvider()
		{
		}

		public IMaybe<IUniversalDataReader> GetReader(string assignmentName)
		{
			return Maybe.Nothing<IUniversalDataReader>();
		}
	}
}
