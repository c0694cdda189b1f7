using Newtonsoft.Json;
using System;
using TreeLanguage.Core.LambdaEnvironment;
using Utilities;

namespace TreeLanguage.Core.TypeChecking
{
    public static class GlobalType
    {
        /// <summary>
        /// Toggles whether attribute sets are included in the string.
        /// </summary>
        public static string ToString(this IGlobalType global, Substitutions substitutions, bool includeAttributes, bool includeMemberNames)
        {
            // A null contained type is rendered as "Undefined", and in that case the attribute
            // suffix is left out even when it is asked for.
            return global.ContainedType == null
                ? "Undefined"
                : global.ContainedType.ToString(substitutions, includeAttributes, includeMemberNames) +
                  (includeAttributes ? ":" + global.Attributes.Code : "");
        }

        /// <summary>
        /// ToString, but with attribute sets and member names excluded.
        /// </summary>
        public static string ToString(this IGlobalType global, Substitutions substitutions)
        {
            return (global).ToString(substitutions, false, false);
        }

        /// <summary>
        /// Converts this type to a string.
        /// </summary>
        public static string Code(this IGlobalType global)
        {
            // A type with no substitutions is printed against the empty set, so no null is passed
            // down.
            return global.ToString(global.Substitutions ?? Substitutions.Empty, false, false);
        }

        /// <summary>
        /// Closes and independizes this global type.
        /// </summary>
        public static ClosedType Close(this IGlobalType type)
        {
            // Throws through Independize when the type is not closed.
            return new ClosedType(type.Independize(), type.Attributes);
        }

        /// <summary>
        /// Uses the substitutions set inside the type to convert this open type to one which is closed by placing meta types inside its slots.
        /// </summary>
        public static MetaType Independize(this IGlobalType global)
        {
            // Only closed types carry the substitutions needed to fill the slots.
            if (!global.IsClosed)
                throw new Exception("Global type must be closed to independize.");

            return global.ContainedType.Independize(global.Substitutions);
        }

        /// <summary>
        /// Gets a fresh closed type which is a clone of this entire value with all bound type variables cloned through a new substitutions, except foreign substitutions are preserved.
        /// </summary>
        public static MetaType GenerateInstance(this IGlobalType global)
        {
            // Each call uses a fresh cache, so two separate instances never share any cloned
            // variables. Pass one cache in to share variables across several calls.
            return global.GenerateInstance(new CloneCache());
        }

        /// <summary>
        /// Gets a fresh closed type which is a clone of this entire value with all bound type variables cloned through a new substitutions, except foreign substitutions are preserved.
        /// </summary>
        public static MetaType GenerateInstance(this IGlobalType global, CloneCache cloneCache)
        {
            if (!global.IsClosed)
                throw new Exception("Global type must be closed to generate instance.");

            // The contained type is resolved through its own substitutions before cloning, and the
            // clone receives those substitutions together with the cache.
            return MetaType.Clone(global.Substitutions, global.ContainedType.Val(global.Substitutions), cloneCache);
        }
    }
}
