/*
 * Array member that can be told ahead of time how to start an object. After ExpStartObject, each
 * StartObject call builds a new ExpJSONObject of the member's type, passes it to the callback for
 * setup and returns it. Without that call, the base behaviour applies.
 */
using System;
using TreeLanguage.Core.TypeChecking;

namespace TreeLanguage.Core.Cache
{
	public class ExpJSONArrayMember : JSONArrayMember
	{
		private Func<JSONObject> _ExpStartObject;
		public ExpJSONArrayMember(JSONItemFactory factory, UniversalType type, JSONArray parent)
			: base(factory, type, parent)
		{
		}

		public void ExpStartObject(Action<ExpJSONObject> takeObject)
		{
			_ExpStartObject = () => {
				// The cast requires the member's type to be a UniversalObjectType.
				var result = new ExpJSONObject(Factory, (UniversalObjectType)Type, this);
				takeObject(result);
				return result;
			};
		}

		public override JSONObject StartObject()
		{
			return _ExpStartObject?.Invoke() ?? base.StartObject();
		}
	}
}
