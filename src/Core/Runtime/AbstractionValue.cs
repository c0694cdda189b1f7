/*
 * Runs a user-defined function value: it pairs a compiled abstraction with the scope it closed
 * over, and applying it binds the arguments as variables before the body runs. ApplyTo may first
 * unpack a struct argument. ApplyToArguments then passes each argument through GetParameterThunk
 * and GetArgumentValue: eager parameters are evaluated first, while the others travel unevaluated
 * inside a StackActionValue and are bound as actions. Zero, one and two arguments take direct
 * paths, and larger counts go through StackMonad.CastContinueReversed. Every variable bound in the
 * new scope is an IStackAction, never a bare value.
 */
using System;
using System.Collections.Generic;
using Utilities;
using TreeLanguage.Utils;
using TreeLanguage.Core.LambdaEnvironment;

namespace TreeLanguage.Core.Runtime
{
    public class AbstractionValue : ILambdaFunction
    {
        /// <summary>
        /// Captured scope; each application builds newScope from it through InnerScopeReversed.
        /// </summary>
        private readonly ValueScope Scope;
        private readonly RunnableAbstraction Term;
        /// <summary>
        /// Passed unchanged to every run of the body.
        /// </summary>
        private readonly IExtraInfo ExtraInfo;

        public AbstractionValue(ValueScope scope, RunnableAbstraction term, IExtraInfo extraInfo)
        {
            Scope = scope;
            Term = term;
            ExtraInfo = extraInfo;
        }

        public override string ToString()
        {
            // The text is the abstraction's source label, and Stringify reuses it.
            return Term.Source.Label;
        }

        public IStackAction<ILambdaValue> ApplyTo(ICountable<IStackAction<ILambdaValue>> arguments)
        {
            if (!Term.ApplyToStruct)
                return ApplyToArguments(arguments);
            else
                return ApplyToStruct(arguments);
        }

        private IStackAction<ILambdaValue> ApplyToStruct(ICountable<IStackAction<ILambdaValue>> arguments)
        {
            // The first argument is evaluated and cast to StructValue, and its Values become the
            // real argument list, so any further arguments are not used. A result that is not a
            // StructValue throws InvalidCastException.
            return arguments[0]
                .Continue(str => ApplyToArguments(((StructValue)str).Values));
        }

        private IStackAction<ILambdaValue> GetParameterThunk(int index, IStackAction<ILambdaValue> argument)
        {
            // index must lie within Term.Parameters.
            var parameter = Term.Parameters[index];
            if (parameter.EvaluationMode == EvaluationMode.Eager)
            {
                // For an eager parameter the argument action itself is returned, so the caller's
                // Continue runs it and receives its value.
                return argument;
            }
            else
            {
                // Otherwise the action is wrapped, not run, in a StackActionValue that completes
                // at once; the flag records whether the mode is Memoize.
                return StackMonad.Complete<ILambdaValue>(new StackActionValue(argument, 
                    parameter.EvaluationMode == EvaluationMode.Memoize));
            }
        }

        private static IStackAction<ILambdaValue> GetArgumentValue(ILambdaValue argValue)
        {
            // Undoes GetParameterThunk: a wrapped action comes back as an action again, and an
            // evaluated eager value is re-wrapped as a completed action.
            var argThunk = argValue as StackActionValue;
            if (argThunk != null)
            {
                // Memoize mode wraps the deferred action with StackMonad.Memoize; any other
                // deferred mode binds the action as it came in.
                if (argThunk.Memoize)
                    return StackMonad.Memoize(argThunk.StackAction);
                else
                    return argThunk.StackAction;
            }
            else
            {
                return StackMonad.Complete(argValue);
            }
        }

        private IStackAction<ILambdaValue> ApplyToArguments(ICountable<IStackAction<ILambdaValue>> arguments)
        {
            if (arguments.Count < 2)
            {
                if (arguments.Count == 1)
                {
                    return GetParameterThunk(0, arguments[0])
                         .Continue(argValue =>
                         {
                             var argument = GetArgumentValue(argValue);

                             // With one argument, the bound list holds just that action.
                             var newScope = Scope.InnerScopeReversed(Utilities.LinkedList.Unit(argument));
                             return Term.Body.MakeStackAction(newScope, ExtraInfo);
                         });
                }
                else
                {
                    // With no arguments, the body runs directly in the captured scope.
                    return Term.Body.MakeStackAction(Scope, ExtraInfo);
                }
            }
            else if (arguments.Count == 2)
            {
                // The nested Continue calls handle argument 0 before argument 1, so eager
                // parameters are evaluated left to right.
                return GetParameterThunk(0, arguments[0])
                    .Continue(argValue0 =>
                    {
                        return GetParameterThunk(1, arguments[1])
                            .Continue(argValue1 =>
                            {
                                var argument0 = GetArgumentValue(argValue0);
                                var argument1 = GetArgumentValue(argValue1);

                                // The list is built last argument first: for arguments (a, b) it
                                // is [b, a], and that is the order InnerScopeReversed receives
                                // here.
                                var newScope = Scope.InnerScopeReversed(Utilities.LinkedList.Cons(argument1,
                                    Utilities.LinkedList.Cons(argument0, Utilities.LinkedList.Empty<IStackAction<ILambdaValue>>())));
                                return Term.Body.MakeStackAction(newScope, ExtraInfo);
                            });
                    });
            }

            // With three or more arguments, each one is mapped lazily to its parameter thunk and
            // collected into a linked list. CastContinueReversed then hands the produced values to
            // the callback, which unwraps them with GetArgumentValue and binds them.
            return StackMonad.CastContinueReversed<ILambdaValue, ILambdaValue>(arguments
                .SelectLazy((arg, index) => GetParameterThunk(index, arg))
                .AsLinkedList(),
                (values) =>
            {
                var argumentValues = values.Select(GetArgumentValue);

                var newScope = Scope.InnerScopeReversed(argumentValues);
                return Term.Body.MakeStackAction(newScope, ExtraInfo);
            });
        }

        public IStackAction<ILiteralValue<string>> Stringify(StringifyOptions options)
        {
            return StackMonad.Complete(new StringValue(ToString()));
        }

        /// <summary>
        /// Used only inside this class, to carry a deferred argument through a Continue without
        /// running it.
        /// </summary>
        private class StackActionValue : ILambdaValue
        {
            public readonly IStackAction<ILambdaValue> StackAction;
            public readonly bool Memoize;

            public StackActionValue(IStackAction<ILambdaValue> stackAction, bool memoize)
            {
                StackAction = stackAction;
                Memoize = memoize;
            }

            public IStackAction<ILiteralValue<string>> Stringify(StringifyOptions options)
            {
                return LambdaValue.Stringify(this, options);
            }
        }
    }
}
