/*
 * Holds a top-level implementation of a class for a constrained type version, made of assignment
 * elements. Those assignments are its children. Its code is a "!implement" header with the class
 * name and the type version code, followed by each assignment's code as a body line through
 * MakeCode.
 */
using System.Collections.Generic;
using System.Linq;
using Utilities;

namespace TreeLanguage.Core
{
	public class CompiledImplementElement : CompiledTopElement, IImplementElement
	{
		public override CodedElementKind CodedElementKind => CodedElementKind.TopElement;

		public override TopElementKind Kind => TopElementKind.Implement;

		public string ClassName { get; private set; }
		public ConstrainedTypeVersion TypeVersion { get; private set; }
		public ICountable<IAssignmentElement> Assignments { get; private set; }

		public override string Code => GetCode();

		public CompiledImplementElement(string typeClass, ConstrainedTypeVersion typeVersion, ICountable<IAssignmentElement> assignments)
		{
			ClassName = typeClass;
			TypeVersion = typeVersion;
			Assignments = assignments;
		}

		public override IEnumerable<ICodedElement> GetChildren() => Assignments;

		private string GetCode()
		{
			return MakeCode($"!implement {ClassName} {TypeVersion.Code}", Assignments.Select(a => a.Code));
		}
	}
}
