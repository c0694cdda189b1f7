/*
 * Provides name and list helpers for editing the parameters of an editable node. ReplaceParameters
 * puts the result of ReplaceParameter into one slot of the list. ReplaceParameter first asks
 * ParameterIsBound whether the body uses the parameter. Otherwise it derives a clash-free name
 * from ReservedNames, which combines the parameter names with the body's non-global free variable
 * names from InnerFreeVariableNames. InsertParameter and AssertCanRemoveParameter cover the other
 * two edits: adding a parameter and refusing to remove a used one.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using TreeLanguage.Core;
using TreeLanguage.Core.TypeChecking;
using Utilities;

namespace TreeLanguage.Editable
{
  public static class ParameterizedEditable
  {
    /// <summary>
    /// The current name is taken out of the reserved set first, so a parameter keeping its own name
    /// is not treated as a clash. Suffixes start at 2: with "x" and "x2" reserved, the loop tries
    /// "x2" and then "x3", and returns "x3". A desired name that is free comes back unchanged.
    /// </summary>
    private static string UniqueName(string desiredName, IMaybe<string> currentName, IImmutableSet<string> reserved)
    {
      var currentDesiredName = desiredName;
      var nameIndex = 1;
      Maybe.Do(currentName, cn =>
      {
        reserved = reserved.Remove(cn);
      });
      while (reserved.Contains(currentDesiredName))
      {
        nameIndex++;
        currentDesiredName = desiredName + nameIndex.ToString();
      }
      return currentDesiredName;
    }

    /// <summary>
    /// A sequence that already is an immutable set is used directly; any other sequence is copied
    /// once into an immutable hash set before the search loop.
    /// </summary>
    private static string UniqueName(string desiredName, IMaybe<string> currentName, IEnumerable<string> reserved)
    {
      return UniqueName(desiredName, currentName, reserved.WhenAs<IImmutableSet<string>>().Else(() => reserved.ToImmutableHashSet()));
    }

    /// <summary>
    /// Yields the parameter names after Purge, then the body's local free variable names when the
    /// editable is also an IApplicableEditable. Otherwise it yields only the parameter names.
    /// Duplicates are not removed here.
    /// </summary>
    private static IEnumerable<string> ReservedNames(this IParameterzedEdiable editable)
    {
      return
        editable
        .Parameters
        .SelectLazy(p => p.Name)
        .Purge()
        .Concat(
          editable
            .WhenAs<IApplicableEditable>()
            .Select(app => app.InnerFreeVariableNames())
            .Else(Enumerable.Empty<string>())
        );
    }

    /// <summary>
    /// True only when the editable is an IApplicableEditable, the parameter at index has a name,
    /// and that name is among the body's local free variable names. Any other editable always gives
    /// false.
    /// </summary>
    public static bool ParameterIsBound(this IParameterzedEdiable parameterized, int index)
    {
      return
        parameterized
          .WhenAs<IApplicableEditable>()
          .And(app => app
            .Parameters
            .ItemAt(index)
            .Name
            .If(name => app.InnerFreeVariableNames().Contains(name))
          ).HasValue;
    }

    /// <summary>
    /// Returns newParameter as is when the current parameter is already that same object. A bound
    /// parameter is kept, so a name in use is never renamed. Otherwise the new name is made unique
    /// and the old evaluation mode is kept.
    /// </summary>
    public static ParameterElement ReplaceParameter(this IParameterzedEdiable parameterized, int index, ParameterElement oldParameter, ParameterElement newParameter)
    {
      // The element stored at index is read from the list itself; its name and evaluation mode are
      // what the rebuilt element is based on.
      var thisOldParameter = parameterized.Parameters.ItemAt(index);
      if (ReferenceEquals(thisOldParameter, newParameter))
      {
        return newParameter;
      }

      if (parameterized.ParameterIsBound(index))
      {
        // The caller's oldParameter argument is returned here, not the element read at index.
        return oldParameter;
      }

      // Only the name is taken from newParameter, and a missing name stays missing. Example:
      // renaming to "y" while another parameter is named "y" produces "y2".
      return new ParameterElement(
        newParameter
        .Name
        .Select(desiredName => UniqueName(desiredName, thisOldParameter.Name, parameterized.ReservedNames())),
        thisOldParameter.EvaluationMode
      );
    }

    /// <summary>
    /// Builds the whole parameter list with the slot at index replaced by ReplaceParameter's
    /// result, so a bound parameter's slot receives oldParameter.
    /// </summary>
    public static ICountable<ParameterElement> ReplaceParameters(this IParameterzedEdiable parameterized, int index, ParameterElement oldParameter, ParameterElement newParameter)
    {
      return parameterized.Parameters.ReplacedAt(index,
        parameterized.ReplaceParameter(index, oldParameter, newParameter)
      ).ToCountable();
    }

    /// <summary>
    /// Global variables are left out, so only local names of the body count.
    /// </summary>
    public static IEnumerable<string> InnerFreeVariableNames(this IApplicableEditable editable)
    {
      return editable.InnerFreeVariables().Keys.Where(var => !var.IsGlobal).Select(var => var.Name);
    }

    /// <summary>
    /// Combines the body's local free variable names with LambdaTerm.Names of the parameters; the
    /// hash set collapses duplicates.
    /// </summary>
    public static ImmutableHashSet<string> ReservedParameterNames(this IApplicableEditable editable)
    {
      return
        editable.InnerFreeVariableNames().Concat(LambdaTerm.Names(editable.Parameters)).ToImmutableHashSet();
    }

    /// <summary>
    /// Places a default ParameterElement at index; no name is chosen or checked here.
    /// </summary>
    public static ICountable<ParameterElement> InsertParameter(this IApplicableEditable editable, int index)
    {
      return
      editable
      .Parameters
      .InsertedAt(index, new ParameterElement()).ToCountable();
    }
    /// <summary>
    /// Looks up a CompiledVariableTerm built from name among the body's free variables. It throws
    /// CompositeOriginException when the name is found and returns normally when it is not. Global
    /// variables are not filtered out in this check.
    /// </summary>
    public static void AssertCanRemoveParameter(this IApplicableEditable editable, string name)
    {
      if (editable.InnerFreeVariables().ContainsKey(new CompiledVariableTerm(InternalTermSource.Instance, name)))
      {
        throw new CompositeOriginException($"Cannot remove variable '{name}' because it is being used in the inner scope.");
      }
    }
  }
}
