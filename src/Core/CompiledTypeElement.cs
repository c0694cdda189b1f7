/*
 * Represents a compiled top-level type declaration. It holds a type name, an equivalence-type text
 * and a countable set of assignments, and exposes those assignments as its only children. It
 * renders its source through MakeCode, using a "!type" header followed by each assignment's code.
 */
using System.Collections.Generic;
using System.Linq;
using Utilities;

namespace TreeLanguage.Core
{
    public class CompiledTypeElement : CompiledTopElement, ITypeElement
    {
        private readonly string _TypeName;
        private readonly string _EquivalenceType;
        private readonly ICountable<IAssignmentElement> _Assignments;

        public override CodedElementKind CodedElementKind => CodedElementKind.TopElement;
        public override TopElementKind Kind => TopElementKind.Type;

        public string TypeName => _TypeName;

        public string EquivalenceType => _EquivalenceType;

        public ICountable<IAssignmentElement> Assignments => _Assignments;

        /// <summary>
        /// Code is rebuilt on every read rather than cached; a null EquivalenceType would make the
        /// Trim call in GetCode throw.
        /// </summary>
        public override string Code => GetCode();

        public CompiledTypeElement(string typeName, string equivalenceType, ICountable<IAssignmentElement> assignments)
        {
            _TypeName = typeName;
            _EquivalenceType = equivalenceType;
            _Assignments = assignments;
        }

        public override IEnumerable<ICodedElement> GetChildren()
        {
            return Assignments;
        }

        private string GetCode()
        {
            return MakeCode("!type " + EquivalenceType.Trim(), Assignments.Select(a => a.Code));
        }
    }
}
