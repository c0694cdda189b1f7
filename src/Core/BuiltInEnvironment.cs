/*
 * Builds one shared type environment on top of PlainEnvironment and, from the static constructor,
 * fills it with the language's built-in values and functions. These cover conversions, regex and
 * string helpers, list access, arithmetic and comparison operators, short-circuit logic, actions
 * and do-block binding, error handling, logging, delays and timing. Each entry pairs a name with a
 * type signature and an implementation. Strict entries receive argument values that are already
 * evaluated. Lazy entries receive unevaluated stack actions and choose when, or whether, to force
 * each one by chaining Continue calls. The private static methods below are those implementations,
 * and several report errors as LambdaEvaluationException so that they travel the evaluator's
 * failure path.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Utilities;
using TreeLanguage.Core.Runtime;
using TreeLanguage.Parsing;
using TreeLanguage.Utils;
using static TreeLanguage.Core.LambdaEnvironment.BuiltInMaker;

namespace TreeLanguage.Core
{
  public class BuiltInEnvironment
  {
    /// <summary>
    /// The builder both stores every registered element and is handed out as the public
    /// environment, so anything registered in the static constructor is visible through Instance.
    /// </summary>
    static readonly LambdaEnvironment.EnvironmentBuilder _Builder = TypeEnvironment.ToBuilder(PlainEnvironment.Instance);
    /// <summary>
    /// Returns the builder object itself, not a separate snapshot of it.
    /// </summary>
    public static ITypeEnvironment Instance { get { return _Builder; } }

    /// <summary>
    /// Runs once, before Instance or any other static member is first used, so the registrations
    /// are always in place by the time a caller reads Instance.
    /// </summary>
    static BuiltInEnvironment()
    {
      // The implementation registered under this name returns its list unchanged; only the
      // declared type changes from LIST to PARALLEL.
      const string PARALLEL = "Control.Parallel";

      // Lazy entries preserve evaluation order and short-circuiting. And returns false without
      // forcing its right side when the left is false, and Or does the same with true. If forces
      // only the branch that the condition picks. List.Cons forces the head before building the
      // cell, while List.Lazy keeps the head unevaluated. Control.Try passes the failure's message
      // string to the catch function. The ValueTree make and read entries return their argument as
      // is, so they only change its type.
      _Builder.AddTopElements(
        LazyFunction(PARALLEL, "<LIST a>:list", "<PARALLEL a>", (args) => args[0]),

        LazyFunction("Core.ToString", "a:value", "STRING", "(menu term)", (args) => args[0].Continue(LambdaValue.Stringify)),

        StrictFunction("Core.ToBoolean", "a:string", "BOOL", "(menu term)", ToBoolean),

        StrictFunction("Core.ToNumber", "a:string", "NUM", "(menu term)", ToNumber),

        LazyFunction("@ValueTree.FullMake", "<PAIR a <LIST <VALUETREE a>>>", "<VALUETREE a>", (args) => args[0]),

        LazyFunction("@ValueTree.FullRead", "<VALUETREE a>", "<PAIR a <LIST <VALUETREE a>>>", (args) => args[0]),

        LazyFunction("Action.Return", "a", "<ACTION a>", (args) => StackMonad.Complete(new SimpleAction(args[0]))),

        LazyFunction("@Action.FullBind", "<ACTION a> <FUNC a <ACTION b>> <FUNC STRING <ACTION b>>", "<ACTION b>", ActionBind),

        LazyFunction(DoBlockTypeInfo.UnitFunctionName, "a", "<ACTION a>", (args) => StackMonad.Complete(new SimpleAction(args[0]))),

        LazyFunction(DoBlockTypeInfo.BindFunctionName, "<ACTION a> <FUNC a <ACTION b>>", "<ACTION b>", DoBlockBind),

        LazyFunction("Control.Throw", "STRING:message", "a", (args) => args[0].Continue(msg => StackMonad.Fail<ILambdaValue>(new LambdaEvaluationException(((ILiteralValue<string>)msg).Value)))),

        LazyFunction("Control.Try", "a:value <FUNC STRING a>:catch", "a",
          (args) => args[0].Continue(
            value => StackMonad.Complete(value),
            exception => args[1].CastContinue<ILambdaFunction>(func => LambdaFunctionHelpers.ApplyTo(func, new StringValue(exception.Message))))),

        Value("Core.Void", "VOID", LambdaVoid.Value),

        LazyFunction("Maybe.Just", "a:value", "<MAYBE a>", (args) => StackMonad.Complete(NullableValue.Create(args[0], LambdaStackMonad.Complete(false)))),

        LazyFunction("Maybe.Read", "<MAYBE a>:maybe <FUNC a b>:reader b", "b", Doc("Reads a nullable."),
          (args) => args[0].Continue(nullable => args[1].Continue(func => NullableValue.Read((ILambdaNullable<ILambdaValue>)nullable, (ILambdaFunction)func, args[2])))),

        Value("Maybe.Nothing", "<MAYBE a>", NullableValue.Nil()),

        LazyFunction("Pair.Create", "a:first b:second", "<PAIR a b>", Doc("Creates a pair."), (args) =>
          StackMonad.Complete((ILambdaValue)new PairValue<ILambdaValue, ILambdaValue>(args[0], args[1]))),

        LazyFunction("Pair.Read", "<PAIR a b>:pair <FUNC a b c>:reader", "c", (args) =>
          args[0].CastContinue<ILambdaPair<ILambdaValue, ILambdaValue>>(pair =>
            args[1].CastContinue<ILambdaFunction>(func => LambdaPair.Read(pair, func)))),

        Value("Core.Infinity", "NUM:" + Doc("Positive infinity."), new NumberValue(Double.PositiveInfinity)),

        StrictFunction("String.Match", "STRING:pattern STRING:text", "<LIST <LIST STRING>>", Doc("Takes a string and a regex and returns a list of list of matches."), RegexMatch),

        StrictFunction("String.Find", "STRING:pattern STRING:text", "STRING", Doc("Takes a string and a regex and returns a matching string."), StringFind),

        StrictFunction("String.IsMatch", "STRING:pattern STRING:text", "BOOL", Doc("Takes a string and a regex and returns whether the string matches the regex."), RegexIsMatch),

        StrictFunction("String.Replace", "STRING:input STRING:pattern STRING:replacement", "STRING", TextReplace),

        StrictFunction("String.Trim", "STRING:text", "STRING", TextTrim),

        StrictFunction("String.ToUpper", "STRING:text", "STRING", TextToUpper),

        StrictFunction("String.ToLower", "STRING:text", "STRING", TextToLower),

        StrictFunction("String.Split", "STRING:input STRING:pattern", "<LIST STRING>", TextSplit),

        LazyFunction("String.Format", "STRING:format <LIST STRING>:parameters", "STRING", Doc("Emulates C#'s Format."), StringFormat),

        LazyFunction("@String.Concat", "<LIST STRING>", "STRING", Doc("Concatenates a list of strings."),
          args => args[0].Continue(list => TextConcat((IListValue<ILambdaValue>)list))),

        LazyFunction("@String.Add", "STRING STRING", "STRING", Doc("Concatenates two strings."), TextAppend),

        LazyFunction("@String.Join", "<LIST STRING> STRING", "STRING", Doc("Concatenates a list of strings using a separator."), TextJoin),

        LazyFunction("String.Read", "STRING:text <FUNC STRING STRING a>:reader a:alt", "a", (args) => TextRead(args[0], args[1], args[2])),

        StrictFunction("String.Length", "STRING:text", "NUM", args => TextLength((ILiteralValue<string>)args[0])),

        StrictFunction("@String.Compare", "STRING:text1 STRING:text2", "NUM", args => TextCompare((ILiteralValue<string>)args[0], (ILiteralValue<string>)args[1])),

        LazyFunction("String.StartsWith", "STRING:text STRING:value", "BOOL", TextStartsWith),

        LazyFunction("String.EndsWith", "STRING:text STRING:value", "BOOL", TextEndsWith),

        LazyValue("String.NewLine", "STRING", StackMonad.Complete(StringValue.Create(Environment.NewLine))),

        LazyFunction("List.Cons", "a:value <LIST a>:list", "<LIST a>", (args) => args[0].Continue(head => StackMonad.Complete(new ConsList<ILambdaValue>(StackMonad.Complete(head), args[1].Cast<IListValue<ILambdaValue>>())))),

        LazyFunction("List.Lazy", "a:value <LIST a>:list", "<LIST a>", (args) => StackMonad.Complete(new ConsList<ILambdaValue>(args[0], args[1].Cast<IListValue<ILambdaValue>>()))),

        LazyFunction("List.Read", "<LIST a>:list <FUNC a <LIST a> b>:reader b:alt", "b",
          (args) => NullablePair.Read(args[0], args[1], args[2])),

        NumericBinaryFunction(MakeSpecificFunctionName(BinaryOperator.Multiply), "NUM", (left, right) => new NumberValue(left * right)),
        NumericBinaryFunction(MakeSpecificFunctionName(BinaryOperator.Divide), "NUM", (left, right) => new NumberValue(left / right)),
        NumericBinaryFunction(MakeSpecificFunctionName(BinaryOperator.Modulus), "NUM", (left, right) => new NumberValue(left % right)),
        NumericBinaryFunction(MakeSpecificFunctionName(BinaryOperator.Add), "NUM", (left, right) => new NumberValue(left + right)),
        NumericBinaryFunction(MakeSpecificFunctionName(BinaryOperator.Subtract), "NUM", (left, right) => new NumberValue(left - right)),
        NumericBinaryFunction(MakeSpecificFunctionName(BinaryOperator.LessThan), "BOOL", (left, right) => new BooleanValue(left < right)),
        NumericBinaryFunction(MakeSpecificFunctionName(BinaryOperator.LessThanOrEqualTo), "BOOL", (left, right) => new BooleanValue(left <= right)),
        NumericBinaryFunction(MakeSpecificFunctionName(BinaryOperator.GreaterThan), "BOOL", (left, right) => new BooleanValue(left > right)),
        NumericBinaryFunction(MakeSpecificFunctionName(BinaryOperator.GreaterThanOrEqualTo), "BOOL", (left, right) => new BooleanValue(left >= right)),

        BinaryFunction(MakeSpecificFunctionName(BinaryOperator.Equal), "a:value1", "a:value2", "BOOL", AreEqual),
        BinaryFunction(MakeSpecificFunctionName(BinaryOperator.NotEqual), "a:value1", "a:value2", "BOOL", AreNotEqual),

        LazyFunction(MakeSpecificFunctionName(BinaryOperator.And), "BOOL:left BOOL:right", "BOOL", (args) =>
          args[0].CastContinue<ILiteralValue<bool>>(left => !left.Value ? StackMonad.Complete((ILambdaValue)new BooleanValue(false)) : args[1])),

        LazyFunction(MakeSpecificFunctionName(BinaryOperator.Or), "BOOL:left BOOL:right", "BOOL", (args) =>
          args[0].CastContinue<ILiteralValue<bool>>(left => left.Value ? StackMonad.Complete((ILambdaValue)new BooleanValue(true)) : args[1])),

        LazyFunction("@.If", "BOOL:condition a:ifTrue a:ifFalse", "a", "(menu term)",
          (args) => args[0].CastContinue<ILiteralValue<bool>>(condition => args[condition.Value ? 1 : 2])),

        StrictFunction<BooleanValue>("@Core.Not", "BOOL:value", "BOOL", values => new BooleanValue(!values[0].Value)),

        LazyFunction("List.Length", "<LIST a>:list", "NUM", ListLength),

        LazyFunction("List.Item", "NUM:index <LIST a>:list", "a", ListItem),

        LazyFunction("@List.Array", "<LIST a>:list", "<LIST a>", ListToArray),

        LazyFunction(PrependInternal("MeasureTime"), "a", 
          "<STRUCT <PARAMETERS NUM a>>", Doc("Measures the time it takes to evaluate the given expression."), 
          (args) => MeasureTime(args[0])),

        // Math Functions
        LazyFunction(PrependInternal("Min"), "NUM NUM", "NUM", Min),
        LazyFunction(PrependInternal("Max"), "NUM NUM", "NUM", Max),
        LazyFunction(PrependInternal("Compare"), "NUM NUM", "NUM", Compare),

        LazyFunction(PrependInternal("Log"), "a:message b:result", "b", Log(false)),

        LazyFunction(PrependInternal("Warn"), "a:message b:result", "b", Log(true)),

        LazyFunction("@Control.Pause", "a", "a", (args) => args[0].Pause()),

        LazyFunction(PrependInternal("Delay"), "NUM:duration b:result", "b", Delay)
      );
    }

    /// <summary>
    /// Takes the source action, a function for the success value and a function for the error
    /// message. All of the bind work is inside the lambda given to the new SimpleAction. When that
    /// thunk runs, it forces the source thunk. On success, it applies args[1] to the value. On
    /// failure, it applies args[2] to the message as a string. Either way, the function must return
    /// a SimpleAction, whose thunk then becomes the result.
    /// </summary>
    private static IStackAction<ILambdaValue> ActionBind(ICountable<IStackAction<ILambdaValue>> args)
    {
      return args[0].Cast<SimpleAction>().Select(action =>
        new SimpleAction(() => 
          action.Thunk.Continue(
            actionValue => args[1].Cast<ILambdaFunction>().Continue(func => LambdaFunctionHelpers.ApplyToSingle(func, actionValue).CastContinue<SimpleAction>(result => result.Thunk)),
            error => args[2].Cast<ILambdaFunction>().Continue(func => LambdaFunctionHelpers.ApplyToSingle(func, StringValue.Create(error.Message)).CastContinue<SimpleAction>(result => result.Thunk)))));
    }

    /// <summary>
    /// Registered under DoBlockTypeInfo.BindFunctionName. It is paired with UnitFunctionName, which
    /// wraps a value in a SimpleAction the same way Action.Return does.
    /// </summary>
    private static IStackAction<ILambdaValue> DoBlockBind(ICountable<IStackAction<ILambdaValue>> args)
    {
      // As ActionBind, with no handler: a failure of the source action is the failure of the
      // whole block.
      return args[0].Cast<SimpleAction>().Select(action =>
        new SimpleAction(() =>
          action.Thunk.Continue(actionValue => args[1].Cast<ILambdaFunction>().Continue(func => LambdaFunctionHelpers.ApplyToSingle(func, actionValue).CastContinue<SimpleAction>(result => result.Thunk)))));
    }

    /// <summary>
    /// The pattern is a regular expression, not a literal separator. For example, "a,b,,c" split on
    /// "," gives four items, "a", "b", "" and "c", and any text captured by groups in the pattern
    /// is added as extra items. Both arguments must be string literals, or the casts throw.
    /// </summary>
    static ILambdaValue TextSplit(ICountable<ILambdaValue> args)
    {
      var text = ((ILiteralValue<string>)args[0]).Value;
      var pattern = ((ILiteralValue<string>)args[1]).Value;
      return ListValue.ToLambda(Regex.Split(text, pattern).AsCountable().SelectAndCache(StringValue.Create));

    }

    /// <summary>
    /// String.Trim removes white-space characters from both ends only, so inner spaces are kept.
    /// </summary>
    private static ILambdaValue TextTrim(ICountable<ILambdaValue> args)
    {
      var text = ((ILiteralValue<string>)args[0]).Value;
      return StringValue.Create(text.Trim());
    }

    /// <summary>
    /// The invariant culture keeps the result from depending on the current culture's casing rules.
    /// </summary>
    static ILambdaValue TextToUpper(ICountable<ILambdaValue> args)
    {
      var text = ((ILiteralValue<string>)args[0]).Value;
      return StringValue.Create(text.ToUpperInvariant());
    }

    /// <summary>
    /// Lower-cases with invariant-culture rules, the mirror of TextToUpper.
    /// </summary>
    static ILambdaValue TextToLower(ICountable<ILambdaValue> args)
    {
      var text = ((ILiteralValue<string>)args[0]).Value;
      return StringValue.Create(text.ToLowerInvariant());
    }

    /// <summary>
    /// Unlike Match and Find, the input comes first here and the pattern second. Every match is
    /// replaced, and the replacement may use regex substitutions such as $1.
    /// </summary>
    static ILambdaValue TextReplace(ICountable<ILambdaValue> args)
    {
      var input = ((ILiteralValue<string>)args[0]).Value;
      var pattern = ((ILiteralValue<string>)args[1]).Value;
      var replacement = ((ILiteralValue<string>)args[2]).Value;
      return StringValue.Create(Regex.Replace(input, pattern, replacement));
    }

    /// <summary>
    /// Forces the duration first and blocks the current thread for that many milliseconds. Only
    /// then does it return the result action, still unevaluated. Convert.ToInt32 rounds to the
    /// nearest whole number, with halves going to the even side, so 2.5 waits 2 ms. A NaN or
    /// out-of-range value throws OverflowException.
    /// </summary>
    private static IStackAction<ILambdaValue> Delay(ICountable<IStackAction<ILambdaValue>> args)
    {
      return args[0].ContinueAsLiteral<Double>(duration =>
      {
        Thread.Sleep(Convert.ToInt32(duration));
        return args[1];
      });
    }

    /// <summary>
    /// Returns at once a function value without forcing anything. When that function is called, it
    /// forces its own first argument as a function and applies it to this call's first argument.
    /// </summary>
    static IStackAction<ILambdaValue> RecRead(ICountable<IStackAction<ILambdaValue>> args)
    {
      return StackMonad.Complete(new LambdaFunction(_args =>
        _args[0].CastContinue<ILambdaFunction>(rec => rec.ApplyTo(args[0].Unit()))));
    }

    /// <summary>
    /// Forces the left argument, then the right. Math.Min returns NaN if either value is NaN.
    /// </summary>
    static IStackAction<ILambdaValue> Min(ICountable<IStackAction<ILambdaValue>> args)
    {
      return args[0].Continue(left =>
        args[1].Continue(right =>
          StackMonad.Complete(NumberValue.Create(Math.Min(((ILiteralValue<double>)left).Value, ((ILiteralValue<double>)right).Value)))));
    }

    /// <summary>
    /// Same evaluation order as Min. Max also returns NaN if either value is NaN.
    /// </summary>
    static IStackAction<ILambdaValue> Max(ICountable<IStackAction<ILambdaValue>> args)
    {
      return args[0].Continue(left =>
        args[1].Continue(right =>
          StackMonad.Complete(NumberValue.Create(Math.Max(((ILiteralValue<double>)left).Value, ((ILiteralValue<double>)right).Value)))));
    }

    /// <summary>
    /// Double.CompareTo gives a negative number, zero or a positive number; for example, comparing
    /// 3 with 5 gives a negative result. NaN counts as equal to NaN and as less than every other
    /// number.
    /// </summary>
    static IStackAction<ILambdaValue> Compare(ICountable<IStackAction<ILambdaValue>> args)
    {
      return args[0].Continue(left =>
        args[1].Continue(right =>
          StackMonad.Complete(NumberValue.Create(((ILiteralValue<double>)left).Value.CompareTo(((ILiteralValue<double>)right).Value)))));
    }

    /// <summary>
    /// For example, "Min" becomes "@.Min"; the registrations use this prefix for the timing, math,
    /// logging and delay helpers.
    /// </summary>
    public static string PrependInternal(string name)
    {
      return "@." + name;
    }

    /// <summary>
    /// Takes the name from LambdaCompiler.GetCoreFunctionName, so these registrations and that
    /// method share one source of operator names.
    /// </summary>
    static string MakeSpecificFunctionName(BinaryOperator op)
    {
      return LambdaCompiler.GetCoreFunctionName(op);
    }

    /// <summary>
    /// Forces the left string before the right one; for example, "ab" and "cd" give "abcd".
    /// </summary>
    static IStackAction<ILambdaValue> TextAppend(ICountable<IStackAction<ILambdaValue>> args)
    {
      return args[0].Continue(left => args[1].Continue(right => StackMonad.Complete(StringValue.Create(((ILiteralValue<string>)left).Value + ((ILiteralValue<string>)right).Value))));
    }

    /// <summary>
    /// Returns an implementation that also takes the evaluation context, so it can reach the
    /// logger. The message and the result are both forced before anything is written. The message
    /// is then turned into text with LambdaValue.Stringify and logged as a warning or as info,
    /// depending on the flag. Finally the already evaluated result is returned.
    /// </summary>
    static Func<IContext, ICountable<IStackAction<ILambdaValue>>, IStackAction<ILambdaValue>> Log(bool warn)
    {
      return (context, args) => args[0].Continue(a => args[1].Continue(b => LambdaValue.Stringify(a).Continue(aStr => { context.Logger.Log(warn ? LogType.Warning : LogType.Info, aStr.Value); return StackMonad.Complete(b); })));
    }

    /// <summary>
    /// string.StartsWith(string) compares using the current culture, unlike the invariant casing
    /// used by ToUpper and ToLower.
    /// </summary>
    static IStackAction<ILambdaValue> TextStartsWith(ICountable<IStackAction<ILambdaValue>> args)
    {
      return args[0].ContinueAsLiteral<string>(text => args[1].ContinueAsLiteral<string>(str => StackMonad.Complete(new BooleanValue(text.StartsWith(str)))));
    }

    /// <summary>
    /// Forces the text and then the suffix; like StartsWith, this comparison uses the current
    /// culture.
    /// </summary>
    static IStackAction<ILambdaValue> TextEndsWith(ICountable<IStackAction<ILambdaValue>> args)
    {
      return args[0].ContinueAsLiteral<string>(text => args[1].ContinueAsLiteral<string>(str => StackMonad.Complete(new BooleanValue(text.EndsWith(str)))));
    }

    /// <summary>
    /// The stopwatch starts when this method is called and is read once the argument's value is
    /// available. The result is a struct holding the elapsed whole milliseconds first, then the
    /// value.
    /// </summary>
    static IStackAction<ILambdaValue> MeasureTime(IStackAction<ILambdaValue> arg)
    {
      var sw = new Stopwatch();
      sw.Start();
      return arg.Continue(val => StackMonad.Complete(new StructValue(Countable.Units<IStackAction<ILambdaValue>>(StackMonad.Complete(new NumberValue(sw.ElapsedMilliseconds)), StackMonad.Complete(val)))));
    }

    /// <summary>
    /// Forces the argument as a list value and passes it to the list's own Length with 0 as its
    /// argument.
    /// </summary>
    static IStackAction<ILambdaValue> ListLength(ICountable<IStackAction<ILambdaValue>> args) => args[0].CastContinue<IListValue<ILambdaValue>>(list => list.Length(0));

    /// <summary>
    /// Forces the index before the list. The cast to int truncates toward zero, so an index of 2.9
    /// reads item 2.
    /// </summary>
    static IStackAction<ILambdaValue> ListItem(ICountable<IStackAction<ILambdaValue>> args) => args[0].CastContinue<ILiteralValue<double>>(index => args[1].CastContinue<IListValue<ILambdaValue>>(list => list.ItemAt((int)index.Value)));

    static IStackAction<ILambdaValue> ListToArray(ICountable<IStackAction<ILambdaValue>> args) => args[0].CastContinue<IListValue<ILambdaValue>>(list => list.ToCountable());

    /// <summary>
    /// Forces the format string, then the list, then each list element. Every parameter must be a
    /// string literal, and placeholders are numbered from zero; for example, "{0}-{1}" with ["a",
    /// "b"] gives "a-b". A bad placeholder such as "{2}" with two parameters, or a non-string
    /// element, throws inside the try. The catch turns that exception into an evaluation failure
    /// instead of letting it escape.
    /// </summary>
    static IStackAction<ILambdaValue> StringFormat(ICountable<IStackAction<ILambdaValue>> args)
    {
      return args[0].CastContinue<ILiteralValue<string>>(format => args[1].CastContinue<IListValue<ILambdaValue>>(list =>
      {
        return list.ToEnumerable().Continue(parameters =>
        {
          try
          {
            var objects = parameters.Select(p => ((ILiteralValue<string>)p).Value).ToArray();
            return StackMonad.Complete((ILambdaValue)new StringValue(String.Format(format.Value, objects)));
          }
          catch (Exception exception)
          {
            return StackMonad.Fail<ILambdaValue>(new LambdaEvaluationException(exception.Message, exception));
          }
        });
      }));
    }

    /// <summary>
    /// Builds a new Regex on every call, and an invalid pattern throws ArgumentException. The match
    /// is not anchored, so pattern "b" matches "abc".
    /// </summary>
    static ILambdaValue RegexIsMatch(ICountable<ILambdaValue> args)
    {
      var pattern = ((ILiteralValue<string>)args[0]).Value;
      var text = ((ILiteralValue<string>)args[1]).Value;
      var regex = new Regex(pattern);
      return BooleanValue.Create(regex.IsMatch(text));
    }

    /// <summary>
    /// Walks successive matches with NextMatch and turns each one into a list of its group values,
    /// where group 0 is the whole match. For example, pattern "(\d)x" on "1x2x" gives [["1x", "1"],
    /// ["2x", "2"]]. A group that did not take part in a match yields "".
    /// </summary>
    static ILambdaValue RegexMatch(ICountable<ILambdaValue> args)
    {
      var pattern = ((ILiteralValue<string>)args[0]).Value;
      var text = ((ILiteralValue<string>)args[1]).Value;

      // A failed Match becomes nothing, which ends the chain of matches.
      Func<Match, IMaybe<Match>> maybeMatch = m => Maybe.WhenTrue(m.Success).Select(m);

      var regex = new Regex(pattern);
      var match = regex.Match(text);
      var lambda = Maybe.LinkedList(maybeMatch(match), m => maybeMatch(m.NextMatch())).Select(m =>
        ListValue.ToLambda(m.Groups.Cast<Group>().Select(group => StringValue.Create(group.Value)))
      );
      return ListValue.ToLambda(lambda);
    }

    /// <summary>
    /// Returns only the first match. It gives "" when there is no match, so a missing match cannot
    /// be told apart from a match of the empty string.
    /// </summary>
    static ILambdaValue StringFind(ICountable<ILambdaValue> args)
    {
      var pattern = ((ILiteralValue<string>)args[0]).Value;
      var text = ((ILiteralValue<string>)args[1]).Value;

      var regex = new Regex(pattern);
      var match = regex.Match(text);
      return StringValue.Create(match.Success ? match.Value : "");
    }

    /// <summary>
    /// Equality is whatever the runtime value's Equals override decides; NotEqual is its exact
    /// negation.
    /// </summary>
    static ILambdaValue AreEqual(ILambdaValue left, ILambdaValue right)
    {
      return new BooleanValue(left.Equals(right));
    }

    static ILambdaValue AreNotEqual(ILambdaValue left, ILambdaValue right)
    {
      return new BooleanValue(!left.Equals(right));
    }

    /// <summary>
    /// The conversions are tried in order, and the first that applies is used: "2.5" becomes 2.5,
    /// and a number such as 7 passes through unchanged.
    /// </summary>
    static ILambdaValue ToNumber(ICountable<ILambdaValue> arg)
    {
      var value = arg[0];
      try
      {
        // Text is read with the invariant culture, as number literals are. True converts to 1 and
        // false to 0. Any failure, including an unsupported value type, is rethrown as an
        // evaluation exception.
        return Maybe.Just(value).Switch<ILiteralValue<double>>(
          val => Maybe.WhenAs<ILiteralValue<string>>(val).Select(s => new NumberValue(Double.Parse(s.Value, CultureInfo.InvariantCulture))),
          val => Maybe.WhenAs<ILiteralValue<bool>>(val).Select(b => new NumberValue(b.Value ? 1 : 0)),
          val => Maybe.WhenAs<ILiteralValue<double>>(val).Select(d => d)
        ).ElseThrow(() => new Exception($"Cannot convert '{value}' to number."));
      }
      catch (Exception exception)
      {
        // Keeps the original exception as the inner exception, so parse errors and the
        // unsupported-type message both reach the evaluator in the same form.
        throw new LambdaEvaluationException(exception.Message, exception);
      }
    }

    /// <summary>
    /// Boolean.Parse accepts "true" or "false" in any letter case, with surrounding white space.
    /// Any other string throws FormatException, and unlike in ToNumber that exception is not
    /// rewrapped. For a number, only 0 gives false, so 0.5, -1 and NaN all give true.
    /// </summary>
    static ILambdaValue ToBoolean(ICountable<ILambdaValue> arg)
    {
      var value = arg[0];
      return Maybe.Just(value).Switch<ILiteralValue<bool>>(
        val => Maybe.WhenAs<ILiteralValue<string>>(val).Select(s => new BooleanValue(Boolean.Parse(s.Value))),
        val => Maybe.WhenAs<ILiteralValue<double>>(val).Select(d => new BooleanValue(d.Value == 0 ? false : true)),
        val => Maybe.WhenAs<ILiteralValue<bool>>(val).Select(b => b)
      ).ElseThrow(() => new Exception($"Cannot convert '{value}' to boolean."));
    }

    /// <summary>
    /// String.Compare(string, string) uses the current culture, so only the sign of the result is
    /// meaningful: negative when the left text sorts first.
    /// </summary>
    static ILambdaValue TextCompare(ILiteralValue<string> left, ILiteralValue<string> right)
    {
      return new NumberValue(String.Compare(left.Value, right.Value));
    }

    /// <summary>
    /// The string counterpart of List.Read. The text is forced first. For an empty string, the
    /// alternative action is returned without forcing the reader. Otherwise the reader gets the
    /// first UTF-16 char and the rest; for example, "abc" gives "a" and "bc".
    /// </summary>
    static IStackAction<ILambdaValue> TextRead(IStackAction<ILambdaValue> textThunk, IStackAction<ILambdaValue> funcThunk, IStackAction<ILambdaValue> bThunk)
    {
      return textThunk.CastContinue<ILiteralValue<string>>(text =>
      {
        if (text.Value.Length == 0)
        {
          return bThunk;
        }
        return funcThunk.CastContinue<ILambdaFunction>(func => LambdaFunctionHelpers.ApplyTo(func, new StringValue(text.Value[0].ToString()), new StringValue(text.Value.Substring(1))));
      });
    }

    /// <summary>
    /// Every element must be a string literal, or the cast in the foreach throws
    /// InvalidCastException. An empty list gives "".
    /// </summary>
    static IStackAction<ILambdaValue> TextConcat(IListValue<ILambdaValue> list)
    {
      return list.ContinueAsEnumerable(values =>
      {
        var builder = new StringBuilder();
        foreach (ILiteralValue<string> stringValue in values)
        {
          builder.Append(stringValue.Value);
        }
        return StackMonad.Complete((ILambdaValue)new StringValue(builder.ToString()));
      });
    }

    /// <summary>
    /// Forces the list and enumerates its elements before forcing the separator. An empty list
    /// gives "" whatever the separator.
    /// </summary>
    static IStackAction<ILiteralValue<string>> TextJoin(ICountable<IStackAction<ILambdaValue>> args)
    {
      return args[0].Cast<IListValue<ILambdaValue>>().Continue(listValue =>
      {
        return listValue.ToEnumerable().Continue(list =>
        {
          return args[1].Cast<ILiteralValue<string>>().Continue<ILiteralValue<string>, StringValue>(separatorValue =>
          {
            return LambdaStackMonad.Complete(String.Join(separatorValue.Value, list.Select(i => ((ILiteralValue<string>)i).Value)));
          });
        });
      });
    }

    /// <summary>
    /// Unlike TextRead, which returns its alternative for an empty string, this method throws
    /// InvalidOperationException on empty input.
    /// </summary>
    static StringValue TextHead(ILiteralValue<string> text)
    {
      if (text.Value.Length == 0)
      {
        throw new InvalidOperationException();
      }
      return new StringValue(text.Value[0].ToString());
    }

    /// <summary>
    /// Returns everything after the first char; for example, "abc" gives "bc". Like TextHead, it
    /// throws on an empty string.
    /// </summary>
    static StringValue TextTail(ILiteralValue<string> text)
    {
      if (text.Value.Length == 0)
      {
        throw new InvalidOperationException();
      }
      return new StringValue(text.Value.Substring(1));
    }

    /// <summary>
    /// Counts UTF-16 code units, so a character outside the Basic Multilingual Plane counts as 2.
    /// </summary>
    static NumberValue TextLength(ILiteralValue<string> text)
    {
      return new NumberValue(text.Value.Length);
    }
  }
}
