/*
 * Builds lambda-term and do-block nodes for the compiled pipeline. Each Create method wraps its
 * arguments in the matching node class, with no checking or transformation. Term nodes receive the
 * Source given at construction. Do-block items, parameters and struct members are built without
 * it. Each do-block item receives its successor at construction, so a chain is built from its last
 * item backwards and its first item is passed to CreateDoBlock.
 */
using Utilities;

namespace TreeLanguage.Core.TypeChecking
{
	public class CompiledLambdaTermGenerator : ILambdaTermGenerator
	{
		/// <summary>
		/// Every term node this generator creates gets this same source instance.
		/// </summary>
		public ITermSource Source { get; }

		public CompiledLambdaTermGenerator(ITermSource source)
		{
			Source = source;
		}

		public ILiteralTerm<string> CreateString(string value)
		{
			return new CompiledStringTerm(Source, value);
		}

		public ILiteralTerm<double> CreateNumber(double value)
		{
			return new CompiledNumberTerm(Source, value);
		}

		public ILiteralTerm<bool> CreateBoolean(bool value)
		{
			return new CompiledBooleanTerm(Source, value);
		}

		public IVariableTerm CreateVariable(IUnion<GlobalName, string> fullName)
		{
			return new CompiledVariableTerm(Source, fullName);
		}

		public IAbstractionTerm CreateAbstraction(bool applyToStruct, ICountable<ParameterElement> parameters, ILambdaTerm body)
		{
			return new CompiledAbstractionTerm(Source, applyToStruct, parameters, body);
		}

		/// <summary>
		/// Unlike CreateAbstraction, this takes its parameters from a many-parameter do-block item
		/// rather than from a list, and it yields a ChildAbstractionTerm.
		/// </summary>
		public IAbstractionTerm CreateChildAbstraction(bool applyToStruct, IManyDoBlockItem doBlockItem, ILambdaTerm body)
		{
			return new ChildAbstractionTerm(Source, applyToStruct, doBlockItem, body);
		}

		public IApplicationTerm CreateApplication(ILambdaTerm function, ICountable<ILambdaTerm> arguments)
		{
			return new CompiledApplicationTerm(Source, function, arguments);
		}

		public IArrayTerm CreateArray(ICountable<ILambdaTerm> items)
		{
			return new CompiledArrayTerm(Source, items);
		}

		public INoneDoBlockItem CreateNoneDoBlockItem(IVariableTerm bind, ILambdaTerm term, IMaybe<IDoBlockItem> next)
		{
			return new NoneDoBlockItem(bind, term, next);
		}

		public ISingleDoBlockItem CreateSingleDoBlockItem(IVariableTerm bind, ILambdaTerm term, ParameterElement parameter,
			IMaybe<IDoBlockItem> next)
		{
			return new SingleDoBlockItem(bind, term, parameter, next);
		}

		public IManyDoBlockItem CreateManyDoBlockItem(IVariableTerm bind, ILambdaTerm term, ICountable<ParameterElement> parameters,
			IMaybe<IDoBlockItem> next)
		{
			return new ManyDoBlockItem(bind, term, parameters, next);
		}

		public IPlaceholderTerm CreatePlaceholder()
		{
			return new CompiledPlaceholderTerm(Source);
		}

		/// <summary>
		/// The name is an IMaybe and may be absent, so a parameter can be built with only an
		/// evaluation mode.
		/// </summary>
		public ParameterElement CreateParameter(IMaybe<string> name, EvaluationMode evaluationMode)
		{
			return new ParameterElement(name, evaluationMode);
		}

		/// <summary>
		/// Returns the constant "Body" on every call and from every instance; it does not depend on
		/// Source.
		/// </summary>
		public string AbstractionBodyPlaceholderName()
		{
			return "Body";
		}

		public IDoBlockTerm CreateDoBlock(IDoBlockItem firstItem)
		{
			return new CompiledDoBlockTerm(Source, firstItem);
		}

		public ITypeofTerm CreateTypeof(ILambdaTerm term)
		{
			return new CompiledTypeofTerm(Source, term);
		}

		public IStructTerm CreateStruct(ICountable<IStructMember> arguments)
		{
			return new CompiledStructTerm(Source, arguments);
		}

		public ICastTerm CreateCast(CastMode castMode, ILambdaTerm term)
		{
			return new CompiledCastTerm(Source, castMode, term);
		}

		public IStructMember CreateStructMember(ParameterElement parameter, ILambdaTerm value)
		{
			return new CompiledStructMember(parameter, value);
		}

		/// <summary>
		/// Region items take no bind or term. A start item carries only its data string and its
		/// successor, and an end item carries only its successor.
		/// </summary>
		public IRegionStartDoBlockItem CreateRegionStart(string data, IMaybe<IDoBlockItem> next)
		{
			return new RegionStartDoBlockItem(data, next);
		}

		public IDoBlockItem CreateRegionEnd(IMaybe<IDoBlockItem> next)
		{
			return new RegionEndDoBlockItem(next);
		}
	}
}
