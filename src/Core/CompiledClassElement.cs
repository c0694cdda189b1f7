/*
 * Holds a top-level class declaration with a name, a type variable, a set of constraint names, an
 * optional default type and named member signatures. It has no child elements. Its code is a
 * header line plus one line per member, joined through MakeCode.
 */
using System;
using System.Collections.Generic;
using TreeLanguage.Core.TypeChecking;
using System.Collections.Immutable;
using System.Linq;
using Utilities;

namespace TreeLanguage.Core
{
	public class CompiledClassElement : CompiledTopElement, IClassElement
	{
		public override CodedElementKind CodedElementKind => CodedElementKind.TopElement;

		public override TopElementKind Kind => TopElementKind.Class;

		public string Name { get; private set; }
		public string TypeVariable { get; private set; }
		public IImmutableSet<string> Constraints { get; private set; }
		public IMaybe<TypeVersion> Default { get; private set; }
		public ICountable<INamedPair<string>> Members { get; private set; }

		public override string Code => GetCode();

		public CompiledClassElement(string name, string typeVariable, IImmutableSet<string> constraints, IMaybe<TypeVersion> @default, ICountable<INamedPair<string>> elements)
		{
			Name = name;
			TypeVariable = typeVariable;
			Constraints = constraints;
			Default = @default;
			Members = elements;
		}

		public override IEnumerable<ICodedElement> GetChildren() => Enumerable.Empty<ICodedElement>();

		private string GetCode()
		{
			// Each constraint is written before the type variable and the pairs are joined by
			// spaces; for example, the single constraint Eq with type variable a yields " [Eq a]
			// =>", and no constraints yield an empty string.
			string implementations = Constraints.Count > 0 ? $" [{Strings.Join(Constraints.Select(c => $"{c} {TypeVariable}"), " ")}] =>" : "";
			string defaultTypes = Default.Leave(tv => $" default {tv.Code}", _ => "");
			// Member names and types are trimmed, so each body line reads "name :: type".
			return MakeCode(
				$"!class {Name}{implementations} {TypeVariable}{defaultTypes}",
				Members.Select(m => $"{m.Name.Trim()} :: {m.Value.Trim()}"));
		}
	}
}
