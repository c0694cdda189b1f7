/*
 * Converts stored universal data back into language values, with a UniversalType becoming a
 * MetaType for the type and an IUniversalDataReader giving the value.
 */
using System.Collections.Immutable;
using TreeLanguage.Core.Runtime;
using TreeLanguage.Core.TypeChecking;
using TreeLanguage.Utils;

namespace TreeLanguage.Core.Cache
{
    public interface IUniversalToLambdaTypeConverter
    {
        MetaType ConvertType(
            UniversalType type);
    }

    public interface IUniversalToLambdaConverter : IUniversalToLambdaTypeConverter
    {
        /// <summary>
        /// Returns a stack action rather than a value, so the reading happens only when that action
        /// runs.
        /// </summary>
        IStackAction<ILambdaValue> ConvertValue(
            Substitutions substitutions,
            MetaType type,
            IUniversalDataReader reader);
    }
}
