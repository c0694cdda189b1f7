/*
 * Object item whose property members can be preset. After ExpPropertyName, each PropertyName call
 * builds an ExpJSONObjectMember typed from the object type's entry for that name, passes it to the
 * callback and returns it. Otherwise the base lookup runs.
 */
using System;
using TreeLanguage.Core.TypeChecking;

namespace TreeLanguage.Core.Cache
{
	public class ExpJSONObject : JSONObject
	{
		/// <summary>
		/// Public and settable, so callers can also assign the factory function directly.
		/// </summary>
		public Func<string, JSONMember> _ExpPropertyName { get; set; }

		public ExpJSONObject(JSONItemFactory factory, UniversalObjectType type, JSONMember parent) : base(factory, type, parent)
		{
		}

		public void ExpPropertyName(Action<ExpJSONObjectMember> takeMember)
		{
			_ExpPropertyName = name => {
				var result = new ExpJSONObjectMember(this.Factory, this.Type[name].Type, this, name);
				takeMember(result);
				return result;
			};
		}

		public override JSONMember PropertyName(string name)
		{
			return _ExpPropertyName?.Invoke(name) ?? base.PropertyName(name);
		}
	}
}
