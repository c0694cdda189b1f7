/*
 * Represents a function application as an immutable term made of a function, an ordered argument
 * list and one attribute set per argument. The editing operations RemoveAt, Insert and Move each
 * build a new term from the same Source and function, so the attribute sets are regenerated empty
 * for the new argument count. Children are yielded with the function first, then each argument in
 * order.
 */
using System.Collections.Generic;
using System.Linq;
using TreeLanguage.Core.TypeChecking;
using Utilities;

namespace TreeLanguage.Core
{
	public class CompiledApplicationTerm : CompiledLambdaTerm, IApplicationTerm, IEditableCompositeOrigin
	{
		public ICountable<AttributeSet> Attributes { get; private set; }
		public ILambdaTerm Function { get; private set; }
		public ICountable<ILambdaTerm> Arguments { get; private set; }

		public bool CanEdit => Source.Editable;
		public override string Label => this.GetApplicationLabel();

		private CompiledApplicationTerm(ITermSource source, ILambdaTerm function, ICountable<ILambdaTerm> arguments, ICountable<AttributeSet> attributes) :
			base(source)
		{
			Function = function;
			Arguments = arguments;
			Attributes = attributes;
		}

		/// <summary>
		/// Every public construction path ends here, pairing the arguments with arguments.Count
		/// empty attribute sets; for example, three arguments give three empty sets.
		/// </summary>
		internal CompiledApplicationTerm(ITermSource source, ILambdaTerm function, ICountable<ILambdaTerm> arguments) :
			this(source, function, arguments, ParameterizedElement.MakeEmpty(arguments.Count))
		{
		}

		internal CompiledApplicationTerm(ITermSource source, ILambdaTerm function, params ILambdaTerm[] arguments) :
			this(source, function, arguments.AsCountable())
		{ }

		internal CompiledApplicationTerm(ITermSource source, string functionName, ICountable<ILambdaTerm> arguments) :
			this(source, new CompiledVariableTerm(source, functionName), arguments)
		{ }

		internal CompiledApplicationTerm(ITermSource source, string functionName, params ILambdaTerm[] arguments) :
			this(source, new CompiledVariableTerm(source, functionName), arguments)
		{ }

		protected override string GetCode() => this.GetApplicationCode();

		protected override LambdaTermType GetTermKind() => LambdaTermType.Application;

		public override IEnumerable<ICodedElement> GetChildren()
		{
			yield return Function;
			foreach (var argument in Arguments)
			{
				yield return argument;
			}
		}

		public ICodedElement RemoveAt(int index)
		{
			return new CompiledApplicationTerm(Source, Function, Arguments.RemovedAt(index).ToCountable());
		}

		public ICodedElement Insert(int index)
		{
			// The new argument is a blank do-block term built with the generator of Source, so
			// Insert(1) on a two-argument term puts a blank between the two arguments.
			return new CompiledApplicationTerm(Source, Function, Arguments.InsertedAt(index, TermGenerator.CreateBlankDoBlockTerm(Source.Generator().Term)).ToCountable());
		}

		public ICodedElement Move(int oldIndex, int newIndex)
		{
			var copy = Arguments.ToList();
			copy.Move(oldIndex, newIndex);
			return new CompiledApplicationTerm(Source, Function, copy.AsCountable());
		}

		/// <summary>
		/// Returns the term unchanged, so a parameter replacement has no effect on an application.
		/// </summary>
		public ICodedElement Replace(int index, ParameterElement oldParameter, ParameterElement newParameter)
		{
			return this;
		}
	}
}
