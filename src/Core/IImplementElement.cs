using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core
{
    /// <summary>
    /// Supplies member assignments of class ClassName for one constrained type version.
    /// </summary>
    public interface IImplementElement : ICodedTopElement
    {
        string ClassName { get; }
        ConstrainedTypeVersion TypeVersion { get; }
        /// <summary>
        /// Asignaciones de los miembros de la clase.
        /// </summary>
        ICountable<IAssignmentElement> Assignments { get; }
    }
}
