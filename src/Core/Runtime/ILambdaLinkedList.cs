/*
 * Lambda list whose Tail is narrowed so walking the tail stays a lambda linked list.
 */
using Utilities;

namespace TreeLanguage.Core.Runtime
{
    public interface ILambdaLinkedList<out T> : ILinkedList<T>, IListValue<T>
        where T : ILambdaValue
    {
        new ILambdaLinkedList<T> Tail { get; }
    }
}
