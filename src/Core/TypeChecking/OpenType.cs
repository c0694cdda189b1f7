using Utilities;
using TreeLanguage.Core.LambdaEnvironment;

namespace TreeLanguage.Core.TypeChecking
{
    /// <summary>
    /// An OpenType represents a Global type that will auto-instantiate when used.
    /// </summary>
    public class OpenType : PseudoGlobalType
    {
        /// <summary>
        /// Open types start with empty substitutions.
        /// </summary>
        public override Substitutions Substitutions { get; protected set; }
        
        OpenType(Substitutions substitutions, MetaType type, AttributeSet attributes)
            : base(type, attributes)
        {
            Substitutions = substitutions;
        }

        /// <summary>
        /// Creates a closed global type without an explicit origin (use only for buitins).
        /// </summary>
        public static ClosedType Closed(MetaType type, AttributeSet attributes)
        {
            return new ClosedType(type, attributes);
        }

        /// <summary>
        /// Creates a closed global type without an explicit origin (use only for buitins).
        /// </summary>
        public static ClosedType Closed(MetaType type)
        {
            return new ClosedType(type, AttributeSet.Empty);
        }

        /// <summary>
        /// Creates an Open global type which will instantiate every time its type is requested.
        /// </summary>
        public static OpenType Open()
        {
            // No type and no attributes; the type is instantiated fresh each time it is requested.
            return new OpenType(Substitutions.Empty, null, AttributeSet.Empty);
        }
    }
}
