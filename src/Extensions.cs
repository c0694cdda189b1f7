/*
 * Adds a Flatten extension that joins a sequence of sequences into one sequence, keeping outer and
 * inner order.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Utilities;
using TreeLanguage.Utils;
using TreeLanguage.Core;

namespace TreeLanguage
{
    public static class Extensions
	{
		public static IEnumerable<T> Flatten<T>(this IEnumerable<IEnumerable<T>> nested)
		{
			return nested.SelectMany(e => e);
		}
    }
}
