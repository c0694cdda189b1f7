/*
 * Defines compiled variable, placeholder, array and literal terms, each bound to an ITermSource
 * through the base constructor. Each concrete class reports a label, its term kind, its code text
 * and its children, and takes the code text from the shared LambdaTerm helpers. Variable names are
 * split into a global or local form at construction. Number text goes through a parse that rejects
 * values printed in exponent form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utilities;
using TreeLanguage.Utils;
using static TreeLanguage.Core.LambdaTerm;

namespace TreeLanguage.Core
{
	public class CompiledVariableTerm : CompiledLambdaTerm, IVariableTerm
	{
		/// <summary>
		/// Built by ParseName: Unit of a GlobalName for a global name, or Error carrying the raw
		/// string for a local one.
		/// </summary>
		public IUnion<GlobalName, string> FullName { get; }

		public override string Label { get { return Name; } }

		public string Name { get; }

		/// <summary>
		/// Checks for the Unit case that ParseName uses for global names.
		/// </summary>
		public bool IsGlobal { get { return ((IUnion)FullName).HasValue; } }

		internal CompiledVariableTerm(ITermSource source, IUnion<GlobalName, string> fullName) : base(source)
		{
			FullName = fullName;

			// Collapses both cases to text: a global name gives its FullName, and a local string
			// is used unchanged.
			Name = FullName.Leave(
				(GlobalName globalName) => globalName.FullName,
				(string localName) => localName
			);
		}

		internal CompiledVariableTerm(ITermSource source, string name) : this(source, ParseName(name)) { }

		public static IUnion<GlobalName, string> ParseName(string name)
		{
			if (name == null) throw new ArgumentNullException(nameof(name));

			if (!IsGlobalName(name))
				return name.Error<GlobalName, string>();

			return GlobalName.Parse(name).Unit<GlobalName, string>();
		}

		/// <summary>
		/// Indexes name[0] with no length check, so an empty string throws
		/// IndexOutOfRangeException.
		/// </summary>
		public static bool IsGlobalName(string name) { return char.IsUpper(name[0]) || name[0] == '@'; }

		protected override string GetCode()
		{
			return LambdaTerm.GetVariableCode(this);
		}

		protected override LambdaTermType GetTermKind() { return LambdaTermType.Variable; }

		public override IEnumerable<ICodedElement> GetChildren()
		{
			yield break;
		}
	}

	public class CompiledPlaceholderTerm : CompiledLambdaTerm, IPlaceholderTerm
	{
		public override string Label { get { return LambdaTerm.GetPlaceholderCode(this); } }

		internal CompiledPlaceholderTerm(ITermSource source) : base(source) { }

		protected override string GetCode()
		{
			return LambdaTerm.GetPlaceholderCode(this);
		}

		protected override LambdaTermType GetTermKind() { return LambdaTermType.Placeholder; }

		public override IEnumerable<ICodedElement> GetChildren()
		{
			yield break;
		}
	}

	public class CompiledArrayTerm : CompiledLambdaTerm, IArrayTerm
	{
		public ICountable<ILambdaTerm> Items { get; private set; }

		public override string Label { get { return "list"; } }

		internal CompiledArrayTerm(ITermSource source, IEnumerable<ILambdaTerm> items) : base(source)
		{
			this.Items = items.AsCountable();
		}

		protected override string GetCode()
		{
			return LambdaTerm.GetArrayCode(this);
		}

		protected override LambdaTermType GetTermKind() { return LambdaTermType.Array; }

		/// <summary>
		/// The items are the only children, in their stored order.
		/// </summary>
		public override IEnumerable<ICodedElement> GetChildren() { return Items; }
	}

	public abstract class CompiledLiteralTerm<T> : CompiledLambdaTerm, ILiteralTerm<T>
	{
		public T Value { get; private set; }

		/// <summary>
		/// Non-generic view of Value, boxed when T is a value type.
		/// </summary>
		object ILiteralTerm.Value { get { return Value; } }

		internal CompiledLiteralTerm(ITermSource source, T value) : base(source)
		{
			this.Value = value;
		}

		public override IEnumerable<ICodedElement> GetChildren()
		{
			yield break;
		}
	}

	public class CompiledNumberTerm : CompiledLiteralTerm<double>
	{
		public override string Label { get { return LambdaTerm.GetNumberCode(this); } }

		internal CompiledNumberTerm(ITermSource source, double value) : base(source, value) { }

		protected override string GetCode()
		{
			return LambdaTerm.GetNumberCode(this);
		}

		protected override LambdaTermType GetTermKind()
		{
			return LambdaTermType.Number;
		}

		/// <summary>
		/// Malformed text throws from double.Parse. A parsed value whose default ToString uses
		/// exponent form is then rejected: "125" returns 125, but "100000000000000000000" prints as
		/// 1E+20 and "0.00001" as 1E-05, so both throw.
		/// </summary>
		public static double SafeParse(string code)
		{
			var parsed = double.Parse(code);

			if (parsed.ToString().Contains('E'))
				throw new Exception("The number has too many digits.");

			return parsed;
		}
	}

	public class CompiledBooleanTerm : CompiledLiteralTerm<bool>
	{
		/// <summary>
		/// Spelled out here, while GetCode goes through GetBooleanCode.
		/// </summary>
		public override string Label { get { return Value ? "true" : "false"; } }

		internal CompiledBooleanTerm(ITermSource source, bool value) : base(source, value) { }

		protected override string GetCode()
		{
			return LambdaTerm.GetBooleanCode(this);
		}

		protected override LambdaTermType GetTermKind()
		{
			return LambdaTermType.Boolean;
		}
	}

	public class CompiledStringTerm : CompiledLiteralTerm<string>
	{
		public override string Label { get { return LambdaTerm.GetStringCode(this); } }

		internal CompiledStringTerm(ITermSource source, string value) : base(source, value) { }

		protected override string GetCode()
		{
			return LambdaTerm.GetStringCode(this);
		}

		protected override LambdaTermType GetTermKind()
		{
			return LambdaTermType.String;
		}
	}
}
