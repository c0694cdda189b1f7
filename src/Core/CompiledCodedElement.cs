/*
 * Base for compiled coded elements: subclasses supply the kind, the code text and the children,
 * and Children re-runs GetChildren on each read.
 */
using System.Collections.Generic;

namespace TreeLanguage.Core
{
	public abstract class CompiledCodedElement : ICodedElement
	{
		public abstract CodedElementKind CodedElementKind { get; }
		public abstract string Code { get; }
		public abstract IEnumerable<ICodedElement> GetChildren();
		public IEnumerable<ICodedElement> Children => this.GetChildren();
	}
}
