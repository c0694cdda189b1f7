/*
 * Converts lambda runtime values into calls on an IUniversalDataWriter, driven by the value's
 * MetaType. Every step is an IStackAction chained with StackMonad.Continue, so evaluating thunks
 * and writing run as continuations rather than direct nested calls, including the recursion over
 * lists and sequences. ConvertValue resolves the type into either a named composite with member
 * types or a plain name, and picks a writer action for it. Composite names it does not handle end
 * in a failed action, while unknown plain names are written as their stringified text.
 */
using System;
using System.Linq;
using TreeLanguage.Core.Actions;
using TreeLanguage.Core.Runtime;
using TreeLanguage.Core.TypeChecking;
using TreeLanguage.Utils;
using Utilities;
using static TreeLanguage.Utils.StackMonad;

namespace TreeLanguage.Core.Cache
{
    public class PlainLambdaToUniversalConverter : PlainLambdaToUniversalTypeConverter, ILambdaToUniversalConverter
    {
        /// <summary>
        /// Shared instance for callers that need no override of the virtual ConvertValue.
        /// </summary>
        public static readonly PlainLambdaToUniversalConverter Instance = new PlainLambdaToUniversalConverter();

        /// <summary>
        /// Evaluates the nullable, then its IsNil flag. A nil value writes nothing; otherwise the
        /// contained value is converted. Inside the list action used for MAYBE, this gives an empty
        /// list for nil and a one-element list otherwise.
        /// </summary>
        private IStackAction<LambdaVoid> ConvertNullable(bool async, Substitutions substitutions, MetaType itemType, IStackAction<ILambdaNullable<ILambdaValue>> nullableThunk, IUniversalDataWriter writer) 
            => StackMonad.Continue(nullableThunk, (ILambdaNullable<ILambdaValue> nullable) => StackMonad.Continue(nullable.IsNil, (ILiteralValue<bool> isNil) =>
                    isNil.Value ?
                    Complete(LambdaVoid.Value) :
                    ConvertValue(async, substitutions, itemType, nullable.Value, writer)));

        /// <summary>
        /// Walks a cons list: evaluate the cell, check IsNil, convert First, then recurse on
        /// Second. For [1, 2] this writes 1, then 2, and stops at the nil cell.
        /// </summary>
        private IStackAction<LambdaVoid> ConvertList(bool async, Substitutions substitutions, MetaType itemType, IStackAction<IListValue<ILambdaValue>> listThunk, IUniversalDataWriter writer) 
            => StackMonad.Continue(listThunk, (IListValue<ILambdaValue> list) => StackMonad.Continue(list.IsNil, (ILiteralValue<bool> isNil) =>
                !isNil.Value ?
                StackMonad.Continue(
                    ConvertValue(async, substitutions, itemType, list.First, writer), 
                    _ => ConvertList(async, substitutions, itemType, list.Second, writer))
                : Complete(LambdaVoid.Value)));

        /// <summary>
        /// Like ConvertList, but each cell is behind an action. The action is evaluated, then its
        /// value thunk yields the pair, then IsNil decides whether to stop or to convert First and
        /// continue with Second.
        /// </summary>
        private IStackAction<LambdaVoid> ConvertSequence(bool async, Substitutions substitutions, MetaType itemType, IStackAction<ILambdaAction<ISequencePair<ILambdaValue>>> actionThunk, IUniversalDataWriter writer) 
            => StackMonad.Continue(actionThunk, (ILambdaAction<ISequencePair<ILambdaValue>> action) => StackMonad.Continue(action.GetActionValueThunk(), (ISequencePair<ILambdaValue> sPair) => StackMonad.Continue(sPair.IsNil, (ILiteralValue<bool> isNil) =>
                isNil.Value ? 
                Complete(LambdaVoid.Value) :
                StackMonad.Continue(
                    ConvertValue(async, substitutions, itemType, sPair.First, writer), 
                    (LambdaVoid latest) => ConvertSequence(async, substitutions, itemType, sPair.Second, writer)))));

        public virtual IStackAction<LambdaVoid> ConvertValue(bool async, Substitutions substitutions, MetaType type, IStackAction<ILambdaValue> thunk, IUniversalDataWriter writer)
            => type.CompositeOrNamed(
                substitutions,
                (string name, CompositeType composite) => {
                    switch (name) {
                        case "ACTION":
                            // Writes only the action's result, converted with the composite's
                            // member at index 1; no wrapper is written for the action itself.
                            return Maybe.Just(StackMonad.Continue(thunk.Cast<SimpleAction>(), (SimpleAction action) => ConvertValue(async, substitutions, composite.Members[1], action.Thunk, writer)));
                        case "SEQUENCE":
                            return Maybe.Just(writer.ListAction(ConvertSequence(async, substitutions, composite.Members[1], thunk.Cast<ILambdaAction<ISequencePair<ILambdaValue>>>(), writer)));
                        case "LIST":
                            return Maybe.Just(writer.ListAction(ConvertList(async, substitutions, composite.Members[1], thunk.Cast<IListValue<ILambdaValue>>(), writer)));
                        case "STRUCT": {
                            // If FromComposite yields nothing, this case yields nothing too, and
                            // the conversion fails. Field i is paired with parameter type i and
                            // written as member i. The field count comes from the value, so the
                            // struct type needs at least that many parameters.
                            return StructType.FromComposite(substitutions, composite).Select<StructType, IStackAction<LambdaVoid>>(structType => StackMonad.Continue(
                                thunk.Cast<StructValue>(),
                                (StructValue structValue) => writer.ObjectAction(
                                    Enumerable.Range(0, structValue.Values.Count)
                                    .Select(index => {
                                        var parameterType = structType.Parameters.Members[index];
                                        var parameterThunk = structValue.Values[index];
                                        return writer.MemberAction(index, ConvertValue(async, substitutions, parameterType, parameterThunk, writer));
                                    })
                                    .Consume(Complete(LambdaVoid.Value)))));
                        }
                        case "FUNC":
                            // Functions are written as their ToString text.
                            return Maybe.Just(StackMonad.Continue(thunk, (ILambdaValue func) => writer.ValueAction(func.ToString())));
                        case "VALUETREE":
                            // Writes a two-member object: member 0 is the node value, converted
                            // with member type 1. Member 1 is the list of children, each converted
                            // with the whole composite again, so nested trees recurse to any
                            // depth.
                            return Maybe.Just(writer.ObjectAction(
                                thunk.CastContinue<ILambdaPair<ILambdaValue, ILambdaValue>>((ILambdaPair<ILambdaValue, ILambdaValue> pair) =>
                                StackMonad.Continue(
                                    writer.MemberAction(0, ConvertValue(async, substitutions, composite.Members[1], pair.First, writer)), _ =>
                                writer.MemberAction(1, writer.ListAction(ConvertList(async, substitutions, composite, pair.Second.Cast<IListValue<ILambdaValue>>(), writer))))))
                                .Select(_ => LambdaVoid.Value));
                        case "MAYBE":
                            return Maybe.Just(writer.ListAction(ConvertNullable(async, substitutions, composite.Members[1], thunk.Cast<ILambdaNullable<ILambdaValue>>(), writer)));                        
                        case "DUMP":
                            // DUMP throws at once instead of taking the failure path below.
                            throw new NotImplementedException("MAYBE and DUMP are not implemented in PlainLambdaToDataConverter's Convert.");
                    }
                    // Any other composite name yields nothing, so the Else branch builds the
                    // failed action.
                    return Maybe.Nothing<IStackAction<LambdaVoid>>();
                },
                (string name) => {
                    switch (name) {
                        case "STRING":
                            // The evaluated value is cast to the literal type; a value of another
                            // runtime type throws InvalidCastException.
                            return Maybe.Just(StackMonad.Continue(thunk, (ILambdaValue val) => writer.ValueAction(((ILiteralValue<string>)val).Value)));
                        case "NUM":
                            return Maybe.Just(StackMonad.Continue(thunk, (ILambdaValue val) => writer.ValueAction(((ILiteralValue<double>)val).Value)));
                        case "BOOL":
                            return Maybe.Just(StackMonad.Continue(thunk, (ILambdaValue val) => writer.ValueAction(((ILiteralValue<bool>)val).Value)));
                    }
                    // Any other named type is stringified with empty options and written as a
                    // string.
                    return Maybe.Just(StackMonad.Continue(LambdaValue.Stringify(thunk, StringifyOptions.Empty), (ILiteralValue<string> val) => writer.ValueAction(val.Value)));
                })
                .Else(() => Fail<LambdaVoid>(new Exception(string.Format("Cannot dump type '{0}'", type.ToString(substitutions, false, false)))));
    }
}
