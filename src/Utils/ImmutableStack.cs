/*
 * Stack held as an ILinkedList whose first item is the top. Pushing returns a new stack and leaves
 * this instance's list reference unchanged.
 */
using System.Collections.Generic;
using Utilities;

namespace TreeLanguage.Utils
{
  public class ImmutableStack<T>
  {
    private readonly ILinkedList<T> Source;

    public ImmutableStack(ILinkedList<T> source)
    {
      Source = source;
    }

    /// <summary>
    /// Index 0 is the top of the stack.
    /// </summary>
    public T Peek(int index)
    {
      return Source.ItemAt(index);
    }

    /// <summary>
    /// Conses the items of values onto stack in their original order. Example: values [a, b] onto
    /// [c] gives [a, b, c], so a ends up on top.
    /// </summary>
    private static ILinkedList<T> Append(ILinkedList<T> values, ILinkedList<T> stack)
    {
      return values
        .Read(
          (h, t) => h.Cons(Append(t, stack)),
          stack
        );
    }
    public ImmutableStack<T> PushReversed(ILinkedList<T> list)
    {
      return new ImmutableStack<T>(Append(list, Source));
    }

    public static ImmutableStack<T> Create()
    {
      return new ImmutableStack<T>(LinkedList.Empty<T>());
    }
  }
}
