/*
 * Checks the arguments in order and throws ArgumentNullException for the first null one, naming it
 * by index, such as values[2].
 */
using System;

namespace Utilities.Diagnostics
{
	public static class Debugging
	{
		public static void AssertAreNotNull(params object[] values)
		{
			for (int i = 0; i < values.Length; i++)
			{
				if (values[i] == null)
				{
					throw new ArgumentNullException($"values[{i}]");
				}
			}
		}
	}
}
