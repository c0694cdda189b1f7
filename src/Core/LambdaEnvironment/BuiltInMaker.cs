/*
 * Builds IBuiltInElement entries that bind a name and a compiled type to a stack action that
 * produces the value. FormatType assembles the type strings, TypeCompiler.CompileOldGlobal
 * compiles them, and every overload ends in one of the LazyValue forms. Strict functions pass
 * through EvaluateArguments, which runs every argument action first, and ReturnValue, which turns
 * a plain result into a completed action. Lazy functions get the argument actions unevaluated and
 * choose which to run.
 */
using System;
using Utilities;
using TreeLanguage.Core.Runtime;
using TreeLanguage.Core.TypeChecking;
using TreeLanguage.Utils;

namespace TreeLanguage.Core.LambdaEnvironment
{
    public static class BuiltInMaker
    {
        #region Helper functions

        /// <summary>
        /// Adapts a function over evaluated values into one over unevaluated argument actions. A
        /// single argument is chained with Continue and rewrapped with Countable.Unit. Any other
        /// count, zero included, goes through ListContinue, which passes all results to applyFunc
        /// together.
        /// </summary>
        public static Func<ICountable<IStackAction<ILambdaValue>>, IStackAction<ILambdaValue>> EvaluateArguments(
            Func<ICountable<ILambdaValue>, IStackAction<ILambdaValue>> applyFunc)
        {
            return (args) =>
            {
                if (args.Count == 1)
                    return StackMonad.Continue(args[0], value => applyFunc(Countable.Unit(value)));
                return StackMonad.ListContinue(args, values => applyFunc(values.AsCountable()));
            };
        }

        /// <summary>
        /// Lifts a synchronous function into a stack action. Only LambdaEvaluationException becomes
        /// a failed action; any other exception escapes the returned delegate.
        /// </summary>
        public static Func<ICountable<ILambdaValue>, IStackAction<ILambdaValue>> ReturnValue(
            Func<ICountable<ILambdaValue>, ILambdaValue> applyFunc)
        {
            return (arguments) =>
            {
                try
                {
                    return StackMonad.Complete(applyFunc(arguments));
                }
                catch (LambdaEvaluationException exception)
                {
                    return StackMonad.Fail<ILambdaValue>(exception);
                }
            };
        }

        #endregion

        #region External / public Functions

        /// <summary>
        /// Builds the textual function type. For example, arguments "NUM NUM", resultType "NUM" and
        /// attributes "x" give "&lt;FUNC NUM NUM NUM&gt;:x". Blank arguments give "&lt;FUNC
        /// NUM&gt;". A null attributes adds no suffix, but an empty string still appends ":".
        /// </summary>
        public static string FormatType(string arguments, string resultType, string attributes)
        {
            var type = string.IsNullOrWhiteSpace(arguments) ?
                string.Format("<FUNC {0}>", resultType) :
                string.Format("<FUNC {0} {1}>", arguments, resultType);
            if (attributes != null)
                type += ":" + attributes;
            return type;
        }

        // Creates a doc string.
        public static string Doc(string text)
        {
            // The text goes in as the code of a generated string term, not as raw text.
            return string.Format("(doc {0})",
                InternalTermSource.Generator.Term.CreateString(text).Code);
        }

        public static IBuiltInElement LazyValue(string name, ClosedType type, Func<IContext, IStackAction<ILambdaValue>> getValue)
        {
            // The context is read from the stack only when the element's action runs, cast to
            // IContext and handed to getValue, so getValue never sees a context at construction
            // time.
            return new BuiltInElement(name, type, 
                StackMonad.Continue(StackMonad.Cast<IContext>(StackMonad.GetContext()), getValue));
        }

        public static IBuiltInElement LazyValue(string name, string type, Func<IContext, IStackAction<ILambdaValue>> getValue)
        {
            // Same as the ClosedType overload, except the type string is compiled first.
            return new BuiltInElement(name, TypeCompiler.CompileOldGlobal(type), 
                StackMonad.Continue(StackMonad.Cast<IContext>(StackMonad.GetContext()), getValue));
        }

        public static IBuiltInElement LazyValue(string name, string type, IStackAction<ILambdaValue> value)
        {
            return new BuiltInElement(name, TypeCompiler.CompileOldGlobal(type), value);
        }

        public static IBuiltInElement LazyValue(string name, ClosedType type, IStackAction<ILambdaValue> thunk)
        {
            return new BuiltInElement(name, type, thunk);
        }


        public static IBuiltInElement ConvertFunction(string name, string argumentType, string resultType)
        {
            // Returns the first argument's action untouched, so the conversion changes only the
            // declared type from argumentType to resultType and forces no evaluation.
            return LazyFunction(name, argumentType, resultType, (args) => args[0]);
        }

        #region Complete value

        public static IBuiltInElement Value(string name, string type, ILambdaValue value)
        {
            // The value already exists, so the element's action completes with it at once.
            return LazyValue(name, type, StackMonad.Complete(value));
        }

        #endregion

        #region Strict Function

        /// <summary>
        /// Creates a IBuiltInElement for the function.
        /// </summary>
        public static IBuiltInElement StrictFunction(string name, string arguments, string resultType, string attributes,
            Func<ICountable<ILambdaValue>, ILambdaValue> applyFunc)
        {
            // The element's action completes with the function object itself; arguments are
            // evaluated only when that function is applied.
            var function = StackMonad.Complete(
                new LambdaFunction(EvaluateArguments(ReturnValue(applyFunc))));
                
            return LazyValue(name, TypeCompiler.CompileOldGlobal(FormatType(arguments, resultType, attributes)), function);
        }
         
        public static IBuiltInElement StrictFunction(string name, string arguments, string resultType,
            Func<ICountable<ILambdaValue>, ILambdaValue> applyFunc)
                => StrictFunction(name, arguments, resultType, attributes: null, applyFunc);

        public static IBuiltInElement StrictFunction<T>(string name, string arguments, string resultType, string attributes,
            Func<ICountable<T>, ILambdaValue> applyFunc)
            where T : ILambdaValue
        {
            // Each evaluated value is cast to T inside the ReturnValue wrapper before applyFunc
            // sees it, so the declared argument types must guarantee T.
            var function = StackMonad.Complete<ILambdaValue>(
                new LambdaFunction(EvaluateArguments(ReturnValue((values) => 
                    applyFunc(values.Cast<T>().AsCountable())))));

            return LazyValue(name, TypeCompiler.CompileOldGlobal(FormatType(arguments, resultType, attributes)), function);
        }

        public static IBuiltInElement StrictFunction<T>(string name, string arguments, string resultType,
            Func<ICountable<T>, ILambdaValue> applyFunc)
            where T : ILambdaValue
                => StrictFunction<T>(name, arguments, resultType, attributes: null, applyFunc);
        #endregion

        #region LazyFunction

        /// <summary>
        /// Creates a IBuiltInElement for the function.
        /// </summary>
        public static IBuiltInElement LazyFunction(string name, string arguments, string resultType, string attributes,
            Func<ICountable<IStackAction<ILambdaValue>>, IStackAction<ILambdaValue>> applyFunc)
        {
            // applyFunc receives the raw argument actions and decides which of them to run and in
            // what order.
            IStackAction<ILambdaValue> function =
                StackMonad.Complete(new LambdaFunction(applyFunc));
            var type = TypeCompiler.CompileOldGlobal(FormatType(arguments, resultType, attributes));
            return LazyValue(name, type, function);
        }

        public static IBuiltInElement LazyFunction(string name, string arguments, string resultType, string attributes,
            Func<IContext, ICountable<IStackAction<ILambdaValue>>, IStackAction<ILambdaValue>> applyFunc)
        {
            // The context is captured when the element's value is produced, and the function
            // closes over it and reuses it for every application.
            return LazyValue(name, TypeCompiler.CompileOldGlobal(FormatType(arguments, resultType, attributes)),
                context => StackMonad.Complete<ILambdaValue>(
                    new LambdaFunction((args) => applyFunc(context, args))));
        }

        public static IBuiltInElement LazyFunction(string name, string arguments, string resultType,
            Func<ICountable<IStackAction<ILambdaValue>>, IStackAction<ILambdaValue>> applyFunc)
                => LazyFunction(name, arguments, resultType, attributes: null, applyFunc);

        public static IBuiltInElement LazyFunction(string name, string arguments, string resultType,
            Func<IContext, ICountable<IStackAction<ILambdaValue>>, IStackAction<ILambdaValue>> applyFunc)
                => LazyFunction(name, arguments, resultType, attributes: null, applyFunc);

        #endregion

        #region Numeric functions

        public static IBuiltInElement BinaryFunction(string name, string leftType, string rightType, string resultType,
            Func<ILambdaValue, ILambdaValue, ILambdaValue> func)
        {
            // The argument string is the two types joined by a space. Left runs to completion
            // before right, and func is called only after both finish.
            return LazyFunction(name, leftType + " " + rightType, resultType, (args) =>
                StackMonad.Continue(args[0], left =>
                StackMonad.Continue(args[1], right => 
                StackMonad.Complete(func(left, right)))));
        }

        public static IBuiltInElement NumericBinaryFunction(string name, string resultType,
            Func<double, double, ILambdaValue> func)
        {
            // With resultType "NUM" the type becomes "<FUNC NUM:number1 NUM:number2 NUM>". The
            // casts to ILiteralValue<double> rely on the NUM arguments evaluating to such
            // literals.
            return BinaryFunction(name, "NUM:number1", "NUM:number2", resultType, (left, right) => 
                func(((ILiteralValue<double>)left).Value, ((ILiteralValue<double>)right).Value));
        }

        #endregion

        #endregion
    }
}
