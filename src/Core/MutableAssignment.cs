/*
 * Represents a top-level assignment whose name, given type and optional equivalence type are fixed
 * at construction, while its value term can be set later through the Value property. Its code text
 * comes from LambdaTerm.GetAssignmentCode, and its only possible child is that value.
 */
using System.Collections.Generic;
using Utilities;
namespace TreeLanguage.Core
{
    internal class MutableAssignment : CompiledTopElement, IAssignmentElement
    {
        private readonly IMaybe<string> _EquivalenceType;
        private readonly string _GivenType;
        private readonly string _VariableName;

        private ILambdaTerm _Value;

        public override CodedElementKind CodedElementKind => CodedElementKind.TopElement;

        public override TopElementKind Kind => TopElementKind.Assignment;

        public IMaybe<string> EquivalenceType => _EquivalenceType;

        /// <summary>
        /// Always false for this element.
        /// </summary>
        public bool Cached => false;

        public string GivenType => _GivenType;

        public string Name => _VariableName;

        public override string Code => LambdaTerm.GetAssignmentCode(this);

        public ILambdaTerm Value
        {
            get => _Value;
            set => SetValue(value);
        }

        public MutableAssignment(string variableName, string givenType, IMaybe<string> equivalenceType)
        {
            _VariableName = variableName;
            _GivenType = givenType;
            _EquivalenceType = equivalenceType;
        }

        private void SetValue(ILambdaTerm value)
        {
            // The operands are interface-typed, so == compares references: only a different term
            // object is stored.
            if (!(_Value == value))
            {
                _Value = value;
            }
        }

        /// <summary>
        /// While no value has been set this yields nothing, so an unassigned element has no
        /// children.
        /// </summary>
        public override IEnumerable<ICodedElement> GetChildren()
        {
            if (Value != null)
            {
                yield return Value;
            }
        }
    }
}
