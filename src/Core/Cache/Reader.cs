/*
 * Copies data from a reader to a writer by walking the universal type. Simple values are copied
 * directly, lists item by item, objects property by property in the type's member order, and trees
 * through their decomposed type. The public overload checks that the two types match first.
 * DataReader is a reader over JSONMember nodes, starting from a root the factory creates. It
 * descends into properties and array members and takes their types from its own universal type.
 */
using TreeLanguage.Core.Runtime;
using Utilities;

namespace TreeLanguage.Core.Cache
{
	public static class UniversalDataReader
	{
		private static void WriteTo(
			UniversalType type,
			IUniversalDataReader source,
			IUniversalDataWriter target)
		{
			type.Switch(
				simple =>
					simple.Switch(
						() => target.Value(source.ReadString()),
						() => target.Value(source.ReadNumber()),
						() => target.Value(source.ReadBoolean())),
				list =>
					target.WriteArray(() =>
					{
						foreach (var child in source.ReadArray())
						{
							// Each item is written using the child reader's own type, which both
							// readers here set from the list's item type.
							WriteTo(child.Type, child, target);
						}
					}),
				obj =>
					target.WriteObject(() =>
					{
						foreach (var child in obj.Members)
						{
							target.PropertyName(child.Name);
							WriteTo(child.Type, source.ReadProperty(child.Name), target);
						}
					}),
				tre =>
					WriteTo(
						tre.Decompose,
						source,
						target));
		}

		public static void WriteTo(
			this IUniversalDataReader source,
			IUniversalDataWriter target)
		{
			// A type mismatch throws before anything is written to the target.
			if (!source.Type.IsSameAs(target.Type, true)) throw new System.ArgumentException("Source and target types are not the same.");

			WriteTo(source.Type, source, target);
		}
	}

	public class DataReader
		: IUniversalDataReader
	{
		public UniversalType Type { get; private set; }

		private readonly JSONMember Current;

		private DataReader(
			JSONMember current,
			UniversalType type)
		{
			this.Current = current;
			this.Type = type;
		}

		public DataReader(
			JSONItemFactory factory,
			UniversalType type,
			string name)
			: this(factory.CreateRoot(type, name), type)
		{

		}

		public string ReadString()
		{
			string value;
			Current.ReadValue(out value);
			return value;
		}

		public bool ReadBoolean()
		{
			bool value;
			Current.ReadValue(out value);
			return value;
		}

		public double ReadNumber()
		{
			double value;
			Current.ReadValue(out value);
			return value;
		}

		public IUniversalDataReader ReadProperty(string name)
		{
			var objType = (UniversalObjectType)Type;
			return new DataReader(
				Current.StartObject().PropertyName(name),
				objType[name].Type);
		}

		public ILinkedList<IUniversalDataReader> ReadArray()
		{
			var arrayType = (UniversalListType)Type;
			// Each array member gets a reader typed with the list's item type.
			return Current.StartArray().Members.Select(
				member => new DataReader(member, arrayType.ItemType));
		}
	}
}
