/*
 * Base of elements that come from code. Each reports its kind, its child elements for walking the
 * tree, and its code text.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core
{
    public interface ICodedElement : ILanguageElement
    {
        CodedElementKind CodedElementKind { get; }
        IEnumerable<ICodedElement> Children { get; }
        string Code { get; }
    }
}
