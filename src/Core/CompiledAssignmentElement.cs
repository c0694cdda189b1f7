/*
 * Holds a top-level named assignment made of a name, a cached flag, a given type string and a
 * value term. Its code text comes from GetAssignmentCode, and its only child is the value term.
 */
using System.Collections.Generic;

namespace TreeLanguage.Core
{
	public class CompiledAssignmentElement : CompiledTopElement, IAssignmentElement
	{
		public override CodedElementKind CodedElementKind => CodedElementKind.TopElement;

		public override TopElementKind Kind => TopElementKind.Assignment;

		public bool Cached { get; private set; }
		public string Name { get; private set; }
		public ILambdaTerm Value { get; private set; }
		public string GivenType { get; private set; }
		public override string Code => this.GetAssignmentCode();

		public CompiledAssignmentElement(string name, bool cached, string givenType, ILambdaTerm value)
		{
			Name = name;
			Cached = cached;
			GivenType = givenType;
			Value = value;
		}

		public override IEnumerable<ICodedElement> GetChildren() => new[] { Value };
	}
}
