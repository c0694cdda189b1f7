namespace TreeLanguage.Core.Runtime
{
	using Utilities;
	using TreeLanguage.Utils;

	/// <summary>
	/// Stack source that ties a step to the lambda term it came from, with a label and the scope it
	/// runs in.
	/// </summary>
	public class TermLambdaSource : IStackActionSource
	{
		public readonly ILambdaTerm Term;
		public readonly string Text;
		public readonly ValueScope Scope;

		public int Precedence => this.Term.Source.SourcePrecedence;

		public TermLambdaSource(ILambdaTerm term, string text, ValueScope scope)
		{
			this.Term = term;
			this.Text = text;
			this.Scope = scope;
		}

		public override string ToString()
		{
			// For example, text "apply" gives "[TLS:APPLY:" followed by the term's Code and "]".
			return "[TLS:" + this.Text.ToUpperInvariant() + ":" + this.Term.Code + "]";
		}
	}
}
