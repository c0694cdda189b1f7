using System.Collections.Immutable;
using TreeLanguage.Core.TypeChecking;

namespace TreeLanguage.Core
{
    /// <summary>
    /// Collects together useful and important type information to be used by 
    /// menuatrribute computations.
    /// </summary>
    public class CompileTypeInfo
    {
        /// <summary>
        /// This member contains constraints on overloaded assignments.
        /// </summary>
        public readonly IImmutableDictionary<string, TypeVariable> GivenVariables;
        /// <summary>
        /// This member contains explicit origins placed in the source code.
        /// </summary>
        public readonly IImmutableDictionary<string, ExplicitOrigin> Origins;

        /// <summary>
        /// This compile type info contains no information.
        /// </summary>
        public static readonly CompileTypeInfo Empty = new CompileTypeInfo();

        /// <summary>
        /// Neither dictionary is checked for null; the shorter constructors pass empty dictionaries
        /// for the part they omit.
        /// </summary>
        public CompileTypeInfo(
            IImmutableDictionary<string, TypeVariable> givenVariables,
            IImmutableDictionary<string, ExplicitOrigin> origins)
        {
            GivenVariables = givenVariables;
            Origins = origins;
        }

        public CompileTypeInfo(IImmutableDictionary<string, ExplicitOrigin> origins)
            : this(ImmutableDictionary<string, TypeVariable>.Empty, origins)
        { }

        public CompileTypeInfo(IImmutableDictionary<string, TypeVariable> constraints)
            : this(constraints, ImmutableDictionary<string, ExplicitOrigin>.Empty)
        { }

        /// <summary>
        /// Private so that outside code uses Empty instead of building another instance with no
        /// information; both dictionaries are empty, never null.
        /// </summary>
        private CompileTypeInfo()
            : this(ImmutableDictionary<string, TypeVariable>.Empty, ImmutableDictionary<string, ExplicitOrigin>.Empty)
        { }
    }
}
