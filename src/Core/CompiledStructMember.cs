/*
 * Pairs a parameter with a lambda term as one struct item, rendered as "parameter: value", with
 * the parameter and then the value as its children.
 */
using Utilities;
using System.Collections.Generic;

namespace TreeLanguage.Core
{
	public class CompiledStructMember : CompiledCodedElement, IStructMember
	{
		private readonly ParameterElement _Parameter;
		private readonly ILambdaTerm _Value;

		public override CodedElementKind CodedElementKind => CodedElementKind.StructItem;

		/// <summary>
		/// Example: an eager parameter named x holding a value whose code is "f" renders as
		/// "&amp;x: f".
		/// </summary>
		public override string Code => string.Format("{0}: {1}", this._Parameter.Code, this._Value.Code);

		public ParameterElement Parameter => this._Parameter;
		public ILambdaTerm Value => this._Value;

		public CompiledStructMember(ParameterElement parameter, ILambdaTerm value)
		{
			this._Parameter = parameter;
			this._Value = value;
		}

		public override IEnumerable<ICodedElement> GetChildren()
		{
			yield return this._Parameter;
			yield return this._Value;
		}
	}
}
