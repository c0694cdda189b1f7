/*
 * Turns optional parameter names into attribute sets, one per position: a set holding a
 * NameAttribute, or the empty set when the name is missing. It also reads the attribute of a given
 * type at each position of a composite origin element.
 */
using System.Collections.Generic;
using System.Linq;
using Utilities;

namespace TreeLanguage.Core
{
	public static class ParameterizedElement
	{
		public static ICountable<AttributeSet> MakeNames(IEnumerable<IMaybe<string>> names)
			=> names.Select(maybe => maybe.Select(name=>new AttributeSet(new NameAttribute(name))).Else(()=>AttributeSet.Empty)).ToCountable();
		public static ICountable<AttributeSet> MakeNames(IEnumerable<ParameterElement> parameters)
			=> MakeNames(parameters.Select(p=>p.Name));
		public static ICountable<AttributeSet> MakeEmpty(int count)
			=> Countable.Repeat(AttributeSet.Empty, count);

		public static ICountable<IMaybe<T>> GetAttributes<T>(this ICompositeOriginElement element)
			where T : ITypeAttribute
			=> element.Attributes.SelectEager(attrs=>attrs.GetOrNothing<T>());
		/// <summary>
		/// Builds the lookups for all positions before indexing; the index must be below the
		/// element's attribute count.
		/// </summary>
		public static IMaybe<T> GetAttribute<T>(this ICompositeOriginElement element, int index)
			where T : ITypeAttribute
			=> element.GetAttributes<T>()[index];
	}
}
