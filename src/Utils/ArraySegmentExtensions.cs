namespace TreeLanguage.Utils
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Provides operations for <see cref="ArraySegment{T}"/>.
    /// </summary>
    internal
        static
        class ArraySegmentExtensions
    {
        /// <summary>
        /// Converts the <see cref="ArraySegment{T}"/> to an <see cref="IEnumerable{T}"/> by returning all values in the segment.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the list and the enumeration.
        /// </typeparam>
        /// <param name="arraySegment">
        /// The segment to enumerate.
        /// </param>
        /// <returns>
        /// The enumeration.
        /// </returns>
        internal
            static
            IEnumerable<T>
            AsEnumerable<T>(this ArraySegment<T> arraySegment)
        {
            // end is computed once. For example, Offset 2 and Count 3 yield the elements at
            // indexes 2, 3 and 4, and Count 0 yields nothing.
            for (int i = arraySegment.Offset, end = arraySegment.Offset + arraySegment.Count; i < end; i++)
            {
                yield
                    return
                        arraySegment.Array[i];
            }
        }
    }
}
