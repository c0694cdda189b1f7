/*
 * Builds formatting functions from a composite format string.
 */
using System;
using TreeLanguage.Core.Runtime;
using TreeLanguage.Core.TypeChecking;
using TreeLanguage.Utils;

namespace TreeLanguage.Core.Runtime
{
	public static class Str
	{
		public static Func<T, string> Format<T>(string format)
		{
			// The argument fills placeholder {0}; for example, Format<int>("n={0}") applied to 5
			// gives "n=5".
			return t => string.Format(format, t);
		}
	}
}
