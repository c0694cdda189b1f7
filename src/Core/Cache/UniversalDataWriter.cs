/*
 * Extension helpers around IUniversalDataWriter that bracket writes with matching start and end
 * calls, either at once or as stack actions that write when they run.
 */
using System;
using TreeLanguage.Core.Runtime;
using TreeLanguage.Core.TypeChecking;
using TreeLanguage.Utils;

namespace TreeLanguage.Core.Cache
{
    public static class UniversalDataWriter
    {
        /// <summary>
        /// The end call runs only if write returns; an exception leaves the array open.
        /// </summary>
        public static void WriteArray(this IUniversalDataWriter writer, Action write)
        {
            writer.StartArray();
            write();
            writer.EndArray();
        }

        public static void WriteObject(this IUniversalDataWriter writer, Action write)
        {
            writer.StartObject();
            write();
            writer.EndObject();
        }

        /// <summary>
        /// StartArray is deferred until the action runs, and EndArray is attached with Do after the
        /// contents; the returned action keeps the contents' result type.
        /// </summary>
        public static IStackAction<T> ListAction<T>(this IUniversalDataWriter writer, IStackAction<T> writeContents)
        {
            return StackMonad.Replace(() =>
            {
                writer.StartArray();
                return writeContents.Do(_ => writer.EndArray());
            });
        }

        public static IStackAction<T> ObjectAction<T>(this IUniversalDataWriter writer, IStackAction<T> writeMembers)
        {
            return StackMonad.Replace(() =>
            {
                writer.StartObject();
                return writeMembers.Do(_ => writer.EndObject());
            });
        }

        /// <summary>
        /// Selects the member by its position in the object type before its value is written; no
        /// closing call is added.
        /// </summary>
        public static IStackAction<T> MemberAction<T>(this IUniversalDataWriter writer, int memberIndex, IStackAction<T> writeValue)
        {
            return StackMonad.Replace(() =>
            {
                writer.PropertyIndex(memberIndex);
                return writeValue;
            });
        }

        /// <summary>
        /// Writes the single value when the action runs and completes with LambdaVoid.
        /// </summary>
        private static IStackAction<LambdaVoid> ValueAction<T>(IUniversalDataWriter writer, Action<T> writeValue, T value)
        {
            return StackMonad.Replace(() =>
            {
                writeValue(value);
                return StackMonad.Complete(LambdaVoid.Value);
            });
        }

        /// <summary>
        /// Each overload passes the matching writer.Value overload for string, number or bool.
        /// </summary>
        public static IStackAction<LambdaVoid> ValueAction(this IUniversalDataWriter writer, string value)
        {
            return ValueAction(writer, writer.Value, value);
        }

        public static IStackAction<LambdaVoid> ValueAction(this IUniversalDataWriter writer, double value)
        {
            return ValueAction(writer, writer.Value, value);
        }

        public static IStackAction<LambdaVoid> ValueAction(this IUniversalDataWriter writer, bool value)
        {
            return ValueAction(writer, writer.Value, value);
        }
    }
}
