/*
 * Base for compiled top elements; MakeCode renders the top line and " {", then each member on its
 * own tab-indented line, then "}".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utilities;

namespace TreeLanguage.Core
{
	public abstract class CompiledTopElement : CompiledCodedElement, ICodedTopElement
	{
		public abstract TopElementKind Kind { get; }

		protected string MakeCode(string topLine, IEnumerable<string> members)
			=> topLine + " {" + Environment.NewLine + members.Select(m=> "\t" + m + Environment.NewLine).Join("") + "}";
	}
}
