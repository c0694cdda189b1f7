/*
 * Prints each IUniversalDataWriter call to the thread logger as indented text and also moves a
 * JSONItem cursor, created for the given type, through the same calls. Start calls print an opener
 * and then push a depth level and an array flag. End calls pop first, so the closer sits at the
 * opener's indent. Values and openers are indented only when the innermost container is an array,
 * so inside an object they follow the property name unindented.
 */
using System;
using TreeLanguage.Core.Runtime;
using Utilities;

namespace TreeLanguage.Core.Cache
{
	public class ConsoleDataWriter : IUniversalDataWriter
	{
		private readonly IThreadLogger Logger;
		private readonly UniversalType _Type;
		public UniversalType Type => _Type;
		private readonly char TabChar;
		private readonly int TabCharsPerTab;
		private int _Depth = 0;

		private JSONItem Current;

		/// <summary>
		/// Stack of container kinds, innermost first: true for an array, false for an object.
		/// </summary>
		private ILinkedList<bool> _Arrays = LinkedList.Empty<bool>();

		public ConsoleDataWriter(IThreadLogger logger, UniversalType type, char tabChar = '\t', int tabCharsPerTab = 1)
		{
			Logger = logger;
			_Type = type;
			Current = JSONItemFactory.Default.CreateRoot(type, "");
			this.TabChar = tabChar;
			this.TabCharsPerTab = tabCharsPerTab;
		}

		private void Write(bool insertTabs, string text)
		{
			if (insertTabs)
			{
				// Indent width is depth times TabCharsPerTab; at depth 2 with the defaults this is
				// two tab characters.
				Logger.Log(LogType.Info, new string(TabChar, _Depth * TabCharsPerTab) + text);
			}
			else
			{
				Logger.Log(LogType.Info, text);
			}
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
			// Returns false when the stack is empty, so a top-level opener or value gets no
			// indent.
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
			// Popping before printing places the closer one level out, level with the line that
			// opened it.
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
			// The cursor's type must be a UniversalObjectType; the index picks the property whose
			// name is then printed and passed to the cursor as with PropertyName.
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
