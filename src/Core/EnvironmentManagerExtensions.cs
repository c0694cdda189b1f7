/*
 * Edits a page of top-level elements by having the page's generator produce replacement elements
 * and swapping them in. Terms are rebuilt rather than changed in place, so every edit replaces a
 * whole top element.
 */
using System;
using System.Linq;
using TreeLanguage.Core.TypeChecking;
using Utilities;

namespace TreeLanguage.Core
{
	public static class EnvironmentManagerExtensions
	{
		public static bool ClearTerm(this IPageIn<ICodedTopElement> page, ICodedTopElement root, ILambdaTerm term)
		{
			// An empty term needs no change, and false tells the caller that nothing was replaced.
			if (term.IsEmpty())
			{
				return false;
			}
			// Do-block terms are cleared to a blank do block, and every other term is cleared to a
			// placeholder.
			if (term is IDoBlockTerm)
			{
				page.ReplaceCodedElement(root, (IDoBlockTerm)term, page.Generator.Term.CreateBlankDoBlockTerm());
				return true;
			}
			page.ReplaceCodedElement(root, term, page.Generator.Term.CreatePlaceholder());
			return true;
		}

		public static ICodedTopElement ReplaceCodedElement(
			this IPageIn<ICodedTopElement> page,
			ICodedTopElement root,
			ICodedElement oldElement,
			ICodedElement newElement)
		{
			// The generator rebuilds root with oldElement swapped for newElement, and the result
			// replaces root on the page. The new root is returned because root is no longer on the
			// page.
			ICodedTopElement newTopElement = (ICodedTopElement)page.Generator.Replace(root, oldElement, newElement);
			page.Replace(root, newTopElement);
			return newTopElement;
		}

		/// <summary>
		/// <para>Replaces any global variable with the specified name <paramref name="oldName"/> with another global variable with the specified name <paramref name="newName"/>.</para>
		/// <para>All parameters are casesensetive.</para>
		/// </summary>
		public static void ReplaceGlobals(this EnvironmentManager.Page<ICodedTopElement> page, string oldName, string newName, bool includeAssignmentName = false)
		{
			// All replacements run inside one transaction. When the name matches and
			// includeAssignmentName is set, a top element is first renamed, and then every
			// variable named oldName inside it is replaced by one named newName. The page is
			// updated only when either step produced a new element.
			page.PerformTransaction(() =>
			{
				foreach (var topElement in page.TopElements)
				{
					var replacementTopElement = (ICodedElement)topElement;
					if (includeAssignmentName && topElement is IAssignmentElement assignmentElement && assignmentElement.Name == oldName)
					{
						replacementTopElement = page.Generator.Top.CreateAssignment(newName, assignmentElement.Value, assignmentElement.GivenType);
					}
					if (replacementTopElement.AllChildNodes(e => e.Children).Any(child => child is IVariableTerm vt && vt.Name == oldName))
					{
						replacementTopElement = page.Generator.Replace(replacementTopElement, e => e.WhenAs<IVariableTerm>().If(v => v.Name == oldName).Select(page.Generator.Term.Var(newName)));
					}
					if (!ReferenceEquals(topElement, replacementTopElement))
					{
						page.Replace(topElement, (ICodedTopElement)replacementTopElement);
					}
				}
			});
		}
	}
}
