/*
 * An editable parameterized element that reports its inner free variables as a mutable dictionary
 * mapping each variable term to a list of variable terms.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using TreeLanguage.Core;
using TreeLanguage.Core.TypeChecking;
using Utilities;

namespace TreeLanguage.Editable
{
    public interface IApplicableEditable : IParameterzedEdiable
    {
        Dictionary<IVariableTerm,List<IVariableTerm>> InnerFreeVariables();
    }
}
