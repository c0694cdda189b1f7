namespace TreeLanguage.Utils
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// A class that returns <see cref="IEnumerator{T}"/> objects from a <see cref="Func{TResult}"/> stored inside.
    /// This allows for easy implementation of the IEnumerable interfaces.
    /// </summary>
    /// <typeparam name="T">
    /// The type of the generated enumerators.
    /// </typeparam>
    public class EnumeratorFactory<T> :
        IEnumerable<T>
    {
        private readonly Func<IEnumerator<T>> _GenerateEnumerator;

        /// <summary>
        /// Instantiates this object.
        /// </summary>
        /// <param name="generateEnumerator">
        /// <see cref="Func{TResult}"/> to store as the object used to implement interface methods.
        /// </param>
        public EnumeratorFactory(Func<IEnumerator<T>> generateEnumerator)
        {
            // The function is stored without checking. A null function fails only on the first
            // enumeration.
            this._GenerateEnumerator = generateEnumerator;
        }

        /// <summary>
        /// Generates an enumerator using the stored <see cref="Func{TResult}"/>.
        /// </summary>
        /// <returns>
        /// The new generator.
        /// </returns>
        public
            IEnumerator<T>
            GetEnumerator()
        {
            return this._GenerateEnumerator();
        }

        IEnumerator
            IEnumerable.GetEnumerator()
        {
            // The non-generic path uses the same function, so both interfaces enumerate the same
            // sequence.
            return this._GenerateEnumerator();
        }
    }
}
