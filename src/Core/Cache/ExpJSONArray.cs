/*
 * Array item whose members can be preset. ExpMembers maps a source list to new ExpJSONArrayMember
 * items of the array's item type and lets the callback set up each one. After that call, Members
 * returns those items instead of the base list.
 */
using System;
using Utilities;

namespace TreeLanguage.Core.Cache
{
	public class ExpJSONArray : JSONArray
	{
		private ILinkedList<JSONArrayMember> _ExpMembers;
		public override ILinkedList<JSONArrayMember> Members => _ExpMembers ?? base.Members;

		public ExpJSONArray(JSONItemFactory factory, UniversalListType type, JSONMember parent)
			: base(factory, type, parent)
		{
		}

		public void ExpMembers<T>(ILinkedList<T> source, Action<T, ExpJSONArrayMember> takeMember)
		{
			_ExpMembers = source.Select(t =>
			{
				var result = new ExpJSONArrayMember(Factory, Type.ItemType, this);
				takeMember(t, result);
				return result;
			});
		}
	}
}
