/*
 * A list value shaped as a nullable pair of an item and the rest of the list. Indexing, length and
 * every conversion each return a stack action rather than a direct result.
 */
using System.Collections.Generic;
using TreeLanguage.Utils;
using Utilities;

namespace TreeLanguage.Core.Runtime
{
    public interface IListValue<out T> : INullablePair<T, IListValue<T>>
      where T : ILambdaValue
    {
        IStackAction<T> ItemAt(int index);

        /// <summary>
        /// Length returns a double literal; its int parameter defaults to 0.
        /// </summary>
        IStackAction<ILiteralValue<double>> Length(int zero = 0);
        IStackAction<ILambdaLinkedList<T>> ToLinkedList();
        IStackAction<ILambdaCountable<T>> ToCountable();
        IStackAction<IEnumerable<T>> ToEnumerable();
    }
}
