/*
 * Keeps named, typed JSON text in memory. Each MemoryDatabaseItem collects JSON in a StringBuilder
 * through the writers it hands out, and parses the text gathered so far through a new reader.
 * MemoryDatabase maps names to such items in a dictionary. Writing has to come before reading,
 * since a reader sees only the text present when it is created.
 */
using System.IO;
using System.Text;
using Utilities;

namespace TreeLanguage.Core.Cache
{
	public class MemoryDatabaseItem
		: IUniversalDatabaseItem
	{
		private readonly string _Name;
		public string Name => _Name;

		private readonly UniversalType _UniversalType;
		public UniversalType UniversalType => _UniversalType;

		/// <summary>
		/// Rebuilt from the builder on each access, so it reflects everything written so far.
		/// </summary>
		public string Text => Builder.ToString();

		private readonly StringBuilder Builder = new StringBuilder();

		public MemoryDatabaseItem(
			string name,
			UniversalType type)
		{
			_Name = name;
			_UniversalType = type;
		}

		public IUniversalDataWriter CreateWriter()
		{
			// Every writer feeds the same builder, so output from two writers ends up in one
			// shared text.
			return new JSONDataWriter(new StringWriter(Builder), _UniversalType);
		}

		public IUniversalDataReader CreateReader()
		{
			return new JSONDataReader(Text, _UniversalType);
		}
	}

	public class MemoryDatabase
		: IUniversalDatabase<MemoryDatabaseItem>
	{
		private readonly System.Collections.Generic.Dictionary<string, MemoryDatabaseItem> Items
			= new System.Collections.Generic.Dictionary<string, MemoryDatabaseItem>();

		public MemoryDatabaseItem this[string name] => Items[name];

		public MemoryDatabaseItem Add(string name, UniversalType type)
		{
			var item = new MemoryDatabaseItem(name, type);
			// Dictionary.Add throws when the name is already present; Set replaces the entry
			// instead.
			Items.Add(name, item);
			return item;
		}

		public MemoryDatabaseItem Set(string name, UniversalType type)
		{
			var item = new MemoryDatabaseItem(name, type);
			// Replacing the entry drops the old item together with any text written into it.
			Items[name] = item;
			return item;
		}

		public bool Remove(string name)
		{
			return Items.Remove(name);
		}

		public bool ContainsName(string name)
		{
			return Items.ContainsKey(name);
		}

		public IMaybe<MemoryDatabaseItem> TryGetValue(string name)
		{
			// This TryGetValue is the extension form that returns a maybe rather than using an out
			// parameter.
			return Items.TryGetValue(name);
		}

		public System.Collections.Generic.IEnumerator<INamedPair<MemoryDatabaseItem>> GetEnumerator()
		{
			return Items.ToNamedPairs().GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
