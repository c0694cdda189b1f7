/*
 * Turns a lambda term tree into a tree of runnable nodes, and later, for a given scope, into stack
 * actions that compute values. Create dispatches on the kind of term: it desugars do blocks,
 * reduces casts to their inner term and throws HasPlaceholderException at any placeholder.
 * Variables are resolved here to indexes, with globals found through the supplied name-to-index
 * map and locals through a linked list of names that each abstraction extends with its parameters.
 * MakeStackAction then builds the actions and gives each TermLambdaSource the original term, a
 * label and the scope.
 */
using System.Collections.Generic;
using System.Linq;
using Utilities;
using TreeLanguage.Core.LambdaEnvironment;
using TreeLanguage.Core.Runtime;
using TreeLanguage.Utils;
using static TreeLanguage.Utils.StackMonad;

namespace TreeLanguage.Core
{
	/// <summary>
	/// Raised by Create when it reaches a placeholder term; the parameterless form uses MESSAGE.
	/// </summary>
	public class HasPlaceholderException : System.Exception
	{
		public const string MESSAGE = "Cannot run this because it contains or depends on a placeholder.";

		public HasPlaceholderException(string msg) : base(msg) { }

		public HasPlaceholderException() : this(MESSAGE) { }
	}

	/// <summary>
	/// A lambda term that is ready to be executed.
	/// All name resolution has been done for it.
	/// </summary>
	public abstract class RunnableTerm
	{
		/// <summary>
		/// The kind of thing this term represents.
		/// </summary>
		public RunnableTermType TermType { get; }

		/// <summary>
		/// The term from which this term was translated.
		/// </summary>
		public ILambdaTerm Source { get; }

		public RunnableTerm(RunnableTermType termType, ILambdaTerm source)
		{
			TermType = termType;
			Source = source;
		}

		/// <summary>
		/// Creates a stack action that will run for this term.
		/// </summary>
		public abstract IStackAction<ILambdaValue> MakeStackAction(ValueScope scope, LambdaEnvironment.IExtraInfo extraInfo);

		/// <summary>
		/// Returns a runnable version of the given term, treating it as a global scope term.
		/// </summary>
		public static RunnableTerm CreateGlobal(ILambdaTerm term, IReadOnlyDictionary<string, int> globalIndexes)
		{
			// Starts with no local names, so every non-global variable in the term must be bound
			// by an abstraction inside it, or the lookup in RunnableVariable throws.
			return Create(term, globalIndexes, LinkedList.Empty<string>());
		}

		/// <summary>
		/// Returns a runnable version of the given term.
		/// </summary>
		public static RunnableTerm Create(ILambdaTerm term, 
			IReadOnlyDictionary<string, int> globalIndexes, 
			ILinkedList<string> localIndexes)
		{
			return term.Read<RunnableTerm>(
				(ILiteralTerm<string> str) => new RunnableString(str),
				(ILiteralTerm<double> num) => new RunnableNumber(num),
				(ILiteralTerm<bool> bol) => new RunnableBoolean(bol),
				(IVariableTerm var) => new RunnableVariable(var, globalIndexes, localIndexes),
				(IAbstractionTerm abs) => new RunnableAbstraction(abs, globalIndexes, localIndexes),
				(IApplicationTerm app) => new RunnableApplication(app, globalIndexes, localIndexes),
				(IArrayTerm arr) => new RunnableArray(arr, globalIndexes, localIndexes),
				(IDoBlockTerm dob) => Create(dob.Desugar(false), globalIndexes, localIndexes),
				(ITypeofTerm typ) => new RunnableTypeof(typ),
				(IPlaceholderTerm pla) => throw new HasPlaceholderException(),
				(IStructTerm str) => new RunnableStruct(str, globalIndexes, localIndexes),
				(ICastTerm cst) => Create(cst.Term, globalIndexes, localIndexes)
			);
		}
	}

	public class RunnableStruct : RunnableTerm
	{
		public ICountable<RunnableTerm> Members { get; }

		public RunnableStruct(IStructTerm source,
			IReadOnlyDictionary<string, int> globalIndexes,
			ILinkedList<string> localIndexes) : base(RunnableTermType.Struct, source)
		{
			Members = source.Members.SelectEager(member => Create(member.Value, globalIndexes, localIndexes));
		}

		public override IStackAction<ILambdaValue> MakeStackAction(ValueScope scope, LambdaEnvironment.IExtraInfo extraInfo)
		{
			// Hands the members' stack actions to StructValue instead of running them here; when
			// they run is left to the value.
			return new Completion<ILambdaValue>(
				new StructValue(Members.SelectLazy(value => value.MakeStackAction(scope, extraInfo))),
				new TermLambdaSource(Source, "struct", scope));
		}
	}

	public class RunnableTypeof : RunnableTerm
	{
		public RunnableTypeof(ITypeofTerm source) : base(RunnableTermType.Typeof, source) { }

		public override IStackAction<ILambdaValue> MakeStackAction(ValueScope scope, LambdaEnvironment.IExtraInfo extraInfo)
		{
			// The argument is never translated or run; its type and the substitutions of its
			// parent info are read from extraInfo instead.
			var info = extraInfo.GetTermInfo(((ITypeofTerm)Source).Argument);

			return new Completion<ILambdaValue>(
				new TypeValue(info.Type, info.Parent.Substitutions, extraInfo),
				new TermLambdaSource(Source, "type", scope));
		}
	}

	public class RunnableApplication : RunnableTerm
	{
		public RunnableTerm Function { get; }

		public ICountable<RunnableTerm> Arguments { get; }

		public RunnableApplication(IApplicationTerm source,
			IReadOnlyDictionary<string, int> globalIndexes,
			ILinkedList<string> localIndexes) : base(RunnableTermType.Application, source)
		{
			Function = Create(source.Function, globalIndexes, localIndexes);
			Arguments = source.Arguments.SelectEager(arg => Create(arg, globalIndexes, localIndexes));
		}

		public override IStackAction<ILambdaValue> MakeStackAction(ValueScope scope, LambdaEnvironment.IExtraInfo extraInfo)
		{
			// Runs the function's action first, then casts the result to ILambdaFunction, which
			// throws InvalidCastException if it is not one. It then applies the function to the
			// arguments' stack actions rather than their values, so argument evaluation is left to
			// the function.
			return Function.MakeStackAction(scope, extraInfo)
				.Continue(
					(ILambdaValue function) => ((ILambdaFunction)function).ApplyTo(Arguments.SelectLazy(arg => arg.MakeStackAction(scope, extraInfo))),
					(IStackActionSource)new TermLambdaSource(Source, "application", scope));
		}
	}

	public class RunnableVariable : RunnableTerm
	{
		public bool IsGlobal { get; }

		public int Index { get; }

		public RunnableVariable(IVariableTerm source,
			IReadOnlyDictionary<string, int> globalIndexes,
			ILinkedList<string> localIndexes) : base(RunnableTermType.Variable, source)
		{
			IsGlobal = source.IsGlobal;
			// A global name is looked up by its full Name in globalIndexes. A local name takes its
			// position in localIndexes, counted from the head, so with locals [z, y, x] variable x
			// gets index 2. An IndexOf result of -1 throws InvalidOperationException.
			Index = IsGlobal
				? globalIndexes[source.Name]
				: localIndexes
					.IndexOf(source.Name)
					.When(i => i >= 0)
					.ElseThrow(() => new System.InvalidOperationException("Variable is not listed on local indexes."));
		}

		public override IStackAction<ILambdaValue> MakeStackAction(ValueScope scope, LambdaEnvironment.IExtraInfo extraInfo)
		{
			// Lookup is delegated to the scope, which receives this node and so its IsGlobal and
			// Index.
			return scope.GetValue(this);
		}
	}

	public class RunnableAbstraction : RunnableTerm
	{
		public ICountable<ParameterElement> Parameters { get; }

		public bool ApplyToStruct { get; }

		public RunnableTerm Body { get; }

		public RunnableAbstraction(IAbstractionTerm source,
			IReadOnlyDictionary<string, int> globalIndexes,
			ILinkedList<string> localIndexes) : base(RunnableTermType.Abstraction, source)
		{
			Parameters = source.Parameters;
			ApplyToStruct = source.ApplyToStruct;
			// The body is translated now, with this abstraction's parameters placed in front of
			// the enclosing locals, so a placeholder inside a function that is never called still
			// throws during Create.
			Body = Create(source.Body, globalIndexes, MakeLocalIndexes(Parameters.Reverse(), localIndexes));
		}

		/// <summary>
		/// Conses the parameters in the order given, first at the head. Because the caller passes
		/// them reversed, the last parameter ends up at the head: for parameters (a, b) over outer
		/// [x] the body sees [b, a, x], making b index 0 and x index 2. An unnamed parameter takes
		/// "^" so the later positions stay aligned.
		/// </summary>
		static ILinkedList<string> MakeLocalIndexes(ICountable<ParameterElement> parameters,
			ILinkedList<string> localIndexes)
		{
			if (parameters.Count > 0)
				return LinkedList.Cons(
					parameters[0].Name.Else("^"),
					MakeLocalIndexes(parameters.Segment(1), localIndexes));

			return localIndexes;
		}

		public override IStackAction<ILambdaValue> MakeStackAction(ValueScope scope, LambdaEnvironment.IExtraInfo extraInfo)
		{
			// Captures the current scope together with this node, without evaluating the body.
			return new Completion<ILambdaValue>(
				new AbstractionValue(scope, this, extraInfo),
				new TermLambdaSource(Source, "abstraction", scope));
		}
	}

	public class RunnableArray : RunnableTerm
	{
		public ICountable<RunnableTerm> Items { get; }

		public RunnableArray(IArrayTerm source,
			IReadOnlyDictionary<string, int> globalIndexes,
			ILinkedList<string> localIndexes) : base(RunnableTermType.Array, source)
		{
			Items = source.Items.SelectEager(item => Create(item, globalIndexes, localIndexes));
		}

		public override IStackAction<ILambdaValue> MakeStackAction(ValueScope scope, LambdaEnvironment.IExtraInfo extraInfo)
		{
			// Items are handed over as unrun stack actions, wrapped in a LazyLambdaCountable.
			return new Completion<ILambdaValue>(
				new LazyLambdaCountable<ILambdaValue>(Items.SelectLazy(item => item.MakeStackAction(scope, extraInfo)), 0),
				new TermLambdaSource(Source, "array", scope));
		}
	}

	public class RunnableString : RunnableTerm
	{
		public string Value { get; }

		public RunnableString(ILiteralTerm<string> source) : base(RunnableTermType.String, source) { Value = source.Value; }

		public override IStackAction<ILambdaValue> MakeStackAction(ValueScope scope, LambdaEnvironment.IExtraInfo extraInfo)
		{
			// Literals complete at once with their value, and the label "literal" is shared by the
			// string, number and boolean cases.
			return new Completion<ILambdaValue>(new StringValue(Value), new TermLambdaSource(Source, "literal", scope));
		}
	}

	public class RunnableNumber : RunnableTerm
	{
		public double Value { get; }

		public RunnableNumber(ILiteralTerm<double> source) : base(RunnableTermType.Number, source) { Value = source.Value; }

		public override IStackAction<ILambdaValue> MakeStackAction(ValueScope scope, LambdaEnvironment.IExtraInfo extraInfo)
		{
			return new Completion<ILambdaValue>(new NumberValue(Value), new TermLambdaSource(Source, "literal", scope));
		}
	}

	public class RunnableBoolean : RunnableTerm
	{
		public bool Value { get; }

		public RunnableBoolean(ILiteralTerm<bool> source) : base(RunnableTermType.Boolean, source) { Value = source.Value; }

		public override IStackAction<ILambdaValue> MakeStackAction(ValueScope scope, LambdaEnvironment.IExtraInfo extraInfo)
		{
			return new Completion<ILambdaValue>(new BooleanValue(Value), new TermLambdaSource(Source, "literal", scope));
		}
	}
}
