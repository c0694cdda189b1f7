/*
 * Root item whose array start can be preset. After ExpStartArray, StartArray builds a new
 * ExpJSONArray of the root's list type, hands it to the callback and returns it; otherwise the
 * base behaviour applies.
 */
using System;
using TreeLanguage.Core.TypeChecking;

namespace TreeLanguage.Core.Cache
{
	public class ExpJSONRoot : JSONRoot
	{
		private Func<JSONArray> _ExpStartArray;

		public ExpJSONRoot(JSONItemFactory factory, UniversalType type, string name)
			: base(factory, type, name)
		{
		}

		public void ExpStartArray(Action<ExpJSONArray> takeArray)
		{
			_ExpStartArray = () => {
				// The cast requires the root's type to be a UniversalListType.
				var result = new ExpJSONArray(Factory, (UniversalListType)Type, this);
				takeArray(result);
				return result;
			};
		}

		public override JSONArray StartArray()
		{
			return _ExpStartArray?.Invoke() ?? base.StartArray();
		}
	}
}
