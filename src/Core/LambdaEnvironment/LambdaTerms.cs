using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core.LambdaEnvironment
{
    /// <summary>
    /// Un elemento global o local que puede ser un builtin, asignacion o definicion de clase
    /// </summary>
    public enum GlobalItemKind
    {
        /// <summary>
        /// Which table a global name resolves from.
        /// </summary>
        BuiltIn,
        Assignment,
        ClassMember
    }

    /// <summary>
    /// Contiene informacion de tipos (conjunto as) como solo lectura y puede 
    /// ser usada en parrallelo desde varios threads.
    /// </summary>
    public interface IExtraInfo
    {
        /// <summary>
        /// Informacion adicional para cada <see cref="ILambdaTerm"/>
        /// </summary>
        ImmutableDictionary<ILambdaTerm, LambdaTermInfo> TermInfos { get; }

        /// <summary>
        /// Conexiones de <see cref="ICompositeOriginElement"/> dentro de un <see cref="ILambdaTerm"/>
        /// </summary>
        ImmutableDictionary<ICompositeOriginElement, IImmutableSet<ICompositeOriginElement>> Connections { get; }
    }
}
