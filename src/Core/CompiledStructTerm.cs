/*
 * Represents a struct literal as an immutable list of members, each pairing a parameter with a
 * value term, plus one attribute set per member. Values and Parameters are lazy projections of the
 * member list. RemoveAt, Insert, Move and Replace each return a new term from the same Source. The
 * internal constructor rebuilds the attribute sets from the member parameter names, so the
 * attributes follow the current members.
 */
using System.Collections.Generic;
using TreeLanguage.Core.TypeChecking;
using TreeLanguage.Editable;
using Utilities;

namespace TreeLanguage.Core
{
	public class CompiledStructTerm : CompiledLambdaTerm, IStructTerm, IParameterzedEdiable, IEditableCompositeOrigin
	{
		private readonly ICountable<IStructMember> _Arguments;
		private readonly ICountable<AttributeSet> _Attributes;

		public override string Label => "struct";
		public ICountable<AttributeSet> Attributes => _Attributes;
		public ICountable<IStructMember> Members => _Arguments;
		public ICountable<ILambdaTerm> Values => _Arguments.SelectLazy(a => a.Value);
		public ICountable<ParameterElement> Parameters => Members.SelectLazy(m => m.Parameter);

		public bool CanEdit => Source.Editable;

		private CompiledStructTerm(ITermSource source, ICountable<IStructMember> arguments, ICountable<AttributeSet> attributes) : base(source)
		{
			_Arguments = arguments;
			_Attributes = attributes;
		}

		internal CompiledStructTerm(ITermSource source, ICountable<IStructMember> arguments) :
			this(source, arguments, ParameterizedElement.MakeNames(arguments.SelectLazy(m => m.Parameter.Name)))
		{
		}

		protected override string GetCode() => this.GetStructCode();

		protected override LambdaTermType GetTermKind() => LambdaTermType.Struct;

		public override IEnumerable<ICodedElement> GetChildren()
		{
			return Members;
		}

		public ICodedElement RemoveAt(int index)
		{
			return new CompiledStructTerm(Source, Members.RemovedAt(index).ToCountable());
		}

		public ICodedElement Insert(int index)
		{
			// A fresh generator over the same Source builds the blank do-block term that becomes
			// the inserted member's value, paired with a default-constructed ParameterElement.
			ILambdaTermGenerator generator = new CompiledLambdaTermGenerator(Source);
			IDoBlockTerm emptyTerm = TermGenerator.CreateBlankDoBlockTerm(generator);
			return new CompiledStructTerm(
				Source,
				Members.InsertedAt(index, new CompiledStructMember(new ParameterElement(), emptyTerm)).ToCountable());
		}

		public ICodedElement Move(int oldIndex, int newIndex)
		{
			var copy = Members.ToList();
			copy.Move(oldIndex, newIndex);
			return new CompiledStructTerm(Source, copy.AsCountable());
		}

		public ICodedElement Replace(int index, ParameterElement oldParameter, ParameterElement newParameter)
		{
			// Only the member at index changes: its parameter comes from ReplaceParameter, and its
			// value term is kept.
			return new CompiledStructTerm(Source, Members.ReplacedAt(index, new CompiledStructMember(this.ReplaceParameter(index, oldParameter, newParameter), Members[index].Value)).ToCountable());
		}
	}
}
