/*
 * Takes the same writer calls as the console writer and keeps the same bookkeeping: a JSONItem
 * cursor created for the type, a depth counter and a stack of array flags. Write has an empty
 * body, so nothing is output. The calls only advance the cursor and the nesting state. Openers
 * push and closers pop before writing, exactly as in the console writer.
 */
using System;
using TreeLanguage.Core.Runtime;
using Utilities;

namespace TreeLanguage.Core.Cache
{
	public class DebugDataWriter : IUniversalDataWriter
	{
		private readonly UniversalType _Type;
		public UniversalType Type => _Type;

		private readonly char TabChar;
		private readonly int TabCharsPerTab;
		private int _Depth = 0;

		private JSONItem Current;

		/// <summary>
		/// Innermost container first; true marks an array, false an object.
		/// </summary>
		private ILinkedList<bool> _Arrays = LinkedList.Empty<bool>();

		public DebugDataWriter(UniversalType type, char tabChar = '\t', int tabCharsPerTab = 1)
		{
			_Type = type;
			Current = JSONItemFactory.Default.CreateRoot(type, "");
			this.TabChar = tabChar;
			this.TabCharsPerTab = tabCharsPerTab;
		}

		private void Write(bool insertTabs, string text)
		{
		}

		private void WriteLine(bool insertTabs, string text)
		{
			Write(insertTabs, text + Environment.NewLine);
		}

		private void Push(bool array)
		{
			_Depth++;
			_Arrays = LinkedList.Cons(array, _Arrays);
		}

		private void Pop()
		{
			_Depth--;
			_Arrays = _Arrays.Tail;
		}

		private bool IsInArray()
		{
			// An empty stack reads as false, so top-level items count as not inside an array.
			return _Arrays.Read((h, t) => h, false);
		}

		public void StartObject()
		{
			WriteLine(IsInArray(), "#{ ");
			Push(false);
			Current = Current.StartObject();
		}

		public void EndObject()
		{
			// Pop comes first so the depth matches the opener's level.
			Pop();
			WriteLine(true, "}");
			Current = Current.EndObject();
		}

		public void StartArray()
		{
			WriteLine(IsInArray(), "[ ");
			Push(true);
			Current = Current.StartArray();
		}

		public void EndArray()
		{
			Pop();
			WriteLine(true, "]");
			Current = Current.EndArray();
		}

		public void PropertyName(string name)
		{
			Write(true, name + ": ");
			Current = Current.PropertyName(name);
		}

		public void PropertyIndex(int index)
		{
			// Requires the cursor's type to be a UniversalObjectType; the index selects the
			// property name that is then handled like PropertyName.
			var name = ((UniversalObjectType)Current.Type)[index].Name;
			PropertyName(name);
		}

		public void Value(bool value)
		{
			WriteLine(IsInArray(), BooleanValue.Stringify(value));
			Current = Current.WriteValue(value);
		}

		public void Value(double value)
		{
			WriteLine(IsInArray(), NumberValue.Stringify(value));
			Current = Current.WriteValue(value);
		}

		public void Value(string value)
		{
			WriteLine(IsInArray(), StringValue.Escape(value));
			Current = Current.WriteValue(value);
		}

		public void Null()
		{
			WriteLine(IsInArray(), "nil");
			Current = Current.WriteNull();
		}

		public IUniversalDataWriter Clone()
		{
			throw new NotSupportedException("Can't clone a ConsoleDataWriter.");
		}

		public void Dispose()
		{
		}
	}
}
