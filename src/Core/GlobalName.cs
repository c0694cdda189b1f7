using Utilities;

namespace TreeLanguage.Core
{
	/// <summary>
	/// Name and SubName are kept as split, so FullName gives back the input. Parse("a.b") gives
	/// Name "a." and SubName "b".
	/// </summary>
	public struct GlobalName
	{
		public readonly string Name;
		public readonly string SubName;
		/// <summary>
		/// The full name, which is <see cref="Name"/> and <see cref="SubName"/> concatenated.
		/// </summary>
		public string FullName { get; }
		/// <summary>
		/// <see cref="SubName"/> wrapped by <see cref="Maybe"/>.
		/// </summary>
		public IMaybe<string> MaybeSubName => Maybe.WhenNotNull(SubName);
		/// <summary>
		/// The namespace/module name (<see cref="Name"/> without the last .).
		/// </summary>
		public IMaybe<string> Module
		{
			get
			{
				// A name without a sub-name has no module part.
				if (SubName == null)
				{
					return Maybe.Nothing<string>();
				}
				// Drops the trailing dot kept in Name, so "a." becomes "a".
				return Maybe.Just(Name.Substring(0, Name.Length - 1));
			}
		}

		private GlobalName(string name, string subName)
		{
			Name = name;
			SubName = subName;
			FullName = Name + SubName;
		}

		/// <summary>
		/// Parses a full name into a new <see cref="GlobalName"/> instance.
		/// </summary>
		public static GlobalName Parse(string fullName)
		{
			// Splits at the first dot only, so "a.b.c" gives Name "a." and SubName "b.c".
			int index = fullName.IndexOf('.');
			if (index == -1)
			{
				return new GlobalName(fullName, null);
			}
			index++;
			return new GlobalName(fullName.Substring(0, index), fullName.Substring(index, fullName.Length - index));
		}

		/// <summary>
		/// Creates a new <see cref="GlobalName"/> instance from <paramref name="fullName"/>.
		/// </summary>
		public static GlobalName Create(string fullName)
		{
			// The whole text becomes Name even if it contains a dot, so Module is Nothing.
			return new GlobalName(fullName, null);
		}

		/// <summary>
		/// Creates a new <see cref="GlobalName"/> instance from a namespace/module and an item name.
		/// </summary>
		/// <param name="nameSpace">The namespcae to create from.</param>
		/// <param name="name">The item name to create from.</param>
		public static GlobalName Create(string nameSpace, string name)
		{
			// The dot is added here, so nameSpace must be given without it.
			return new GlobalName(nameSpace + ".", name);
		}
	}
}
