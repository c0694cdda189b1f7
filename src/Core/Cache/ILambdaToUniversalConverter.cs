/*
 * Converts in the other direction: a MetaType, resolved through substitutions and extra type info,
 * becomes a UniversalType, and a value goes into an IUniversalDataWriter.
 */
using System.Collections.Immutable;
using TreeLanguage.Core.Runtime;
using TreeLanguage.Core.TypeChecking;
using TreeLanguage.Utils;

namespace TreeLanguage.Core.Cache
{
    public interface ILambdaToUniversalTypeConverter
    {
        UniversalType ConvertType(
            Substitutions substitutions,
            LambdaEnvironment.IExtraInfo extraInfo,
            MetaType type);
    }

    public interface ILambdaToUniversalConverter : ILambdaToUniversalTypeConverter
    {
        /// <summary>
        /// The value arrives as an unevaluated thunk, and the returned action yields only
        /// LambdaVoid, so its whole effect is what it writes.
        /// </summary>
        IStackAction<LambdaVoid> ConvertValue(
            bool async,
            Substitutions substitutions,
            MetaType type,
            IStackAction<ILambdaValue> thunk,
            IUniversalDataWriter writer);
    }
}
