/*
 * Compares variable terms by name alone, so two distinct terms with equal names are equal; the
 * single shared comparer is Instance.
 */
using System;
using System.Collections.Generic;
using Utilities;

namespace TreeLanguage.Core
{
	public class VariableEqualityComparer : IEqualityComparer<IVariableTerm>
	{
		private VariableEqualityComparer()
		{ }
		public bool Equals(IVariableTerm x, IVariableTerm y) => x.Name.Equals(y.Name);
		public int GetHashCode(IVariableTerm obj) => obj.Name.GetHashCode();

		public static readonly VariableEqualityComparer Instance = new VariableEqualityComparer();
	}
}
