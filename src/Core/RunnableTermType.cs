using System;
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core
{
    /// <summary>
    /// Tipos de <see cref="ILambdaTerm"/> a los que pueden
    /// ser reducidos por el backend. Para funciones escribir el tipo 
    /// entre parentesis y concatenar con '|'. Por ejemplo
    /// <see langword="(Bool|String|Number)[] -> (Array|Number)"/>
    /// indicando que la funcion puede devolver un arreglo o un
    /// numero y acepta un arreglo como primer argumento.
    /// 
    /// <para>En casos donde no se pueden saber cuantos argumentos
    /// debe aceptar la funcion o no se desea especifricar en cada
    /// funcion se puede usar el tipo previo <see cref="Reader"/>
    /// ya que lo que este representa es manejado como siempre aceptando lo demas:
    /// <code>
    /// Reader     |
    /// Number     | Number[]       -> Any
    /// _other_
    /// </code>
    /// O para aceptar cualquier cantidad de argumentos:
    /// <code>
    /// Reader     | () -> Any
    /// _other_
    /// </code>
    /// </para>
    /// </summary>
    public enum RunnableTermType
    {
        /// <summary>
        /// One bit per kind, so a set of accepted kinds is the OR of its members. For example,
        /// String | Number is 3.
        /// </summary>
        String = (1 << 0),
        Number = (1 << 1),
        Boolean = (1 << 2),
        Array = (1 << 3),
        Abstraction = (1 << 4),
        Variable = (1 << 5),
        Application = (1 << 6),
        /// <summary>
        /// Bits 11 and 12 are shared with LambdaTermType.Typeof and Struct; keep them in step with
        /// that enum.
        /// </summary>
        Typeof = 1 << 11,
        Struct = 1 << 12,

        /// <summary>
        /// <see cref="IReaderTerm"/> que puede devolver cualquier cosa
        /// </summary>
        Reader = 1 << 15,
    }
}
