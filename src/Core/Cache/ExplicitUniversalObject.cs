/*
 * Pairs a universal type with a delegate that yields a reader on demand; each GetReader call
 * invokes the delegate again.
 */
using System;

namespace TreeLanguage.Core.Cache
{
	public class ExplicitUniversalObject : IUniversalObject
	{
		private readonly UniversalType _Type;
		public UniversalType Type => _Type;

		private readonly Func<IUniversalDataReader> _GetReader;

		public ExplicitUniversalObject(UniversalType type, Func<IUniversalDataReader> getReader)
		{
			_Type = type;
			_GetReader = getReader;
		}

		public IUniversalDataReader GetReader()
		{
			return _GetReader();
		}
	}
}
