using System;
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core
{
    /// <summary>
    /// Parameter of an abstraction or do-block item. An empty Name makes it private, so it cannot
    /// be supplied by name.
    /// </summary>
    public interface IParameterElement : ITypedElement, ICodedElement
    {
        /// <summary>
        /// Identicador del <see cref="ParameterElement"/> que puede usarse para buscar 
        /// argumentos por nombre en <see cref="IApplicationTerm.Arguments"/>.
        /// Si <see langword="null"/> se trata de un parametro privado.
        /// </summary>
        IMaybe<string> Name { get; }

        /// <summary>
        /// Si este valor debe ser memoizado, el valor del argumento se calcula una sola vez:
        /// basta que lo necesite el cuerpo de la abstraccion para que se calcule. Se mantiene
        /// una cache del resultado.
        /// 
        /// Si <see cref="EvaluationMode.Eager"/> el argumento es calculado sin importar si el parametro
        /// se usa o no.
        /// 
        /// Si <see cref="EvaluationMode.Lazy"/> se computa el argumento cada vez que sea necesitado.
        /// </summary>
        EvaluationMode EvaluationMode { get; }
    }
}
