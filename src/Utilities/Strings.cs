/*
 * Extension form of string.Join, taking the sequence first and the separator second.
 */
using System;
using System.Collections.Generic;

namespace Utilities
{
	public static class Strings
	{
		public static string Join(this IEnumerable<string> values, string separator)
		{
			return string.Join(separator, values);
		}
	}
}
