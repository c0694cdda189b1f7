/*
 * Wraps a composite type that has the built-in function shape: a first member named as the
 * function marker, a second member that is a composite named as the parameters marker, and a third
 * member holding the result. FromComposite does the shape check and yields nothing when either
 * test fails. The CreateApplication and CreateAbstraction overloads then build lambda terms sized
 * to the parameter list. The overloads taking an ITermSource or a function name wrap it in a
 * CompiledLambdaTermGenerator or a variable term and delegate to the generator-based form.
 */
using System;
using Utilities;
using TreeLanguage.Core.LambdaEnvironment;
using System.Collections.Generic;
using System.Linq;

namespace TreeLanguage.Core.TypeChecking
{
	public struct FunctionType
	{
		public readonly CompositeType SourceType;

		public readonly ParametersType Parameters;
		public readonly MetaType ResultType;

		FunctionType(Substitutions substitutions, CompositeType sourceType, CompositeType parametersType, MetaType resultType)
		{
			this.SourceType = sourceType;
			this.ResultType = resultType;

			this.Parameters = new ParametersType(substitutions, parametersType);
		}

		/// <summary>
		/// Reads Members[0], [1] and [2], so the composite needs at least three members. And runs
		/// its lambda only when the first test passed, so the second member is inspected only for
		/// function-headed composites. The result member is resolved through the given
		/// substitutions when the wrapper is built.
		/// </summary>
		public static IMaybe<FunctionType> FromComposite(Substitutions substitutions, CompositeType type)
		{
			return
				Maybe.WhenTrue(type.Members[0].IsNamed(substitutions, BuiltInTypes.FUNC)).
				And(() => type.Members[1].WhenCompositeNamed(substitutions, BuiltInTypes.PARAMETERS)).
				Select(ps => new FunctionType(substitutions, type, ps, type.Members[2].Val(substitutions)));
		}

		public IApplicationTerm CreateApplication(ILambdaTermGenerator generator, ILambdaTerm function, Func<ILambdaTerm> createArgument)
		{
			// createArgument is called once per parameter, eagerly. For a three-parameter function
			// it runs three times, and a callback that returns one shared term yields three
			// identical arguments.
			var args = Countable.Range(0, this.Parameters.Members.Count).SelectEager(arg => createArgument());
			return generator.CreateApplication(function, args);
		}

		public IApplicationTerm CreateApplication(ITermSource source, ILambdaTerm function, Func<ILambdaTerm> createArgument)
		{
			return CreateApplication(new CompiledLambdaTermGenerator(source), function, createArgument);
		}

		public IApplicationTerm CreateApplication(ILambdaTermGenerator generator, string functionName, Func<ILambdaTerm> createArgument)
		{
			return CreateApplication(generator, TermGenerator.CreateVariable(generator, functionName), createArgument);
		}

		public IApplicationTerm CreateApplication(ITermSource source, string functionName, Func<ILambdaTerm> createArgument)
		{
			return CreateApplication(new CompiledLambdaTermGenerator(source), functionName, createArgument);
		}

		public IAbstractionTerm CreateAbstraction(ILambdaTermGenerator generator, IExtraInfo extraInfo, ILambdaTerm body, IEnumerable<string> excludedNames)
		{
			// The names come from the parameter list, made distinct from each other and from
			// excludedNames. They become the abstraction's parameters wrapped around body.
			var names = this.Parameters.GetDistinctNames(extraInfo, NameFixing.Lambda, excludedNames);
			return generator.CreateAbstraction(false, names.SelectEager(name => TermGenerator.CreateParameter(generator, name)), body);
		}

		public IAbstractionTerm CreateAbstraction(ITermSource source, IExtraInfo extraInfo, ILambdaTerm body, IEnumerable<string> excludedNames)
		{
			return CreateAbstraction(new CompiledLambdaTermGenerator(source), extraInfo, body, excludedNames);
		}
	}
}
