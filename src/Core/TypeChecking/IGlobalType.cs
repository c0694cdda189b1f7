/*
 * A global type: whether it is closed, its attributes, its contained MetaType and substitutions,
 * and a way to build a MetaType instance for a PseudoGlobalType target.
 */
using System.Collections.Immutable;
using TreeLanguage.Core;
using TreeLanguage.Core.LambdaEnvironment;
using TreeLanguage.Core.TypeChecking;
using Utilities;

namespace TreeLanguage.Core.TypeChecking
{
    public interface IGlobalType
    {
        bool IsClosed { get; }
        AttributeSet Attributes { get; }
        MetaType ContainedType { get; }
        Substitutions Substitutions { get; }

        MetaType GenerateInstanceFor(PseudoGlobalType target);
    }
}
