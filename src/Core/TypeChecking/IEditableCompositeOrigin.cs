/*
 * An editable element with attribute sets. Its edits by index (remove, insert, move, and replacing
 * a parameter) each return an ICodedElement, and CanEdit tells whether editing applies.
 */
using System.Collections.Immutable;
using TreeLanguage.Core;
using Utilities;

namespace TreeLanguage.Core.TypeChecking
{
    public interface IEditableCompositeOrigin : ICodedElement, ICompositeOriginElement
    {
        bool CanEdit { get; }

        ICodedElement RemoveAt(int index);
        ICodedElement Insert(int index);
        ICodedElement Move(int oldIndex, int newIndex);
        ICodedElement Replace(int index,
            ParameterElement oldParameter,
            ParameterElement newParameter);
    }
}
