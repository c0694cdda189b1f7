/*
 * Factory for every term and term part, tied to a term source. Do block items must be built back
 * to front, because each one takes its IMaybe Next item when it is created.
 */
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core.TypeChecking
{
    public interface ILambdaTermGenerator
    {
        ITermSource Source { get; }
        IStructMember CreateStructMember(ParameterElement parameter, ILambdaTerm value);
        /// <summary>
        /// A name with no value makes the parameter private, following IParameterElement.Name.
        /// </summary>
        ParameterElement CreateParameter(IMaybe<string> name, EvaluationMode evaluationMode);
        IPlaceholderTerm CreatePlaceholder();
        string AbstractionBodyPlaceholderName();
        IAbstractionTerm CreateAbstraction(bool applyToStruct, ICountable<ParameterElement> parameters, ILambdaTerm body);
        /// <summary>
        /// Unlike CreateAbstraction, this takes its parameters from a many-parameter do block item
        /// rather than from a list.
        /// </summary>
        IAbstractionTerm CreateChildAbstraction(bool applyToStruct, IManyDoBlockItem doBlockItem, ILambdaTerm body);
        IArrayTerm CreateArray(ICountable<ILambdaTerm> items);
        ILiteralTerm<double> CreateNumber(double value);
        ILiteralTerm<bool> CreateBoolean(bool value);
        ILiteralTerm<string> CreateString(string value);
        IVariableTerm CreateVariable(IUnion<GlobalName, string> fullName);
        IApplicationTerm CreateApplication(ILambdaTerm function, ICountable<ILambdaTerm> arguments);
        /// <summary>
        /// The three item factories take no parameter, one parameter or a countable list of
        /// parameters, matching the None, Single and Many modes.
        /// </summary>
        INoneDoBlockItem CreateNoneDoBlockItem(IVariableTerm bind, ILambdaTerm term, IMaybe<IDoBlockItem> next);
        ISingleDoBlockItem CreateSingleDoBlockItem(IVariableTerm bind, ILambdaTerm term, ParameterElement parameter, IMaybe<IDoBlockItem> next);
        IManyDoBlockItem CreateManyDoBlockItem(IVariableTerm bind, ILambdaTerm term, ICountable<ParameterElement> parameters, IMaybe<IDoBlockItem> next);
        /// <summary>
        /// A region start carries data text, while a region end takes only its next item.
        /// </summary>
        IRegionStartDoBlockItem CreateRegionStart(string data, IMaybe<IDoBlockItem> next);
        IDoBlockItem CreateRegionEnd(IMaybe<IDoBlockItem> next);
        /// <summary>
        /// Takes only the first item, so the whole chain must exist before this is called.
        /// </summary>
        IDoBlockTerm CreateDoBlock(IDoBlockItem first);
        ITypeofTerm CreateTypeof(ILambdaTerm term);
        /// <summary>
        /// Members come from CreateStructMember.
        /// </summary>
        IStructTerm CreateStruct(ICountable<IStructMember> arguments);
        ICastTerm CreateCast(CastMode castMode, ILambdaTerm term);
    }
}
