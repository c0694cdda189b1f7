namespace TreeLanguage.Utils
{
    using System;

    /// <summary>
    /// Provides convenient operations for determining whether objects are null.
    /// </summary>
    public static class NullableHelpers
    {
        /// <summary>
        /// Returns the result of one of two functions depending on the return value of HasValue.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the value wrapped by the nullable.
        /// </typeparam>
        /// <typeparam name="R">
        /// The type returned by the function arguments.
        /// </typeparam>
        /// <param name="nullable">
        /// The object wrapping the nullable type.
        /// </param>
        /// <param name="ifHasValue">
        /// The function to run which takes the value wrapped by the nullable as an input and returns a black-box, arbitrary value.
        /// </param>
        /// <param name="ifNull">
        /// The function to run when the nullable is not set.
        /// </param>
        /// <returns>
        /// The resulting value of either ifHasValue or ifNull.
        /// </returns>
        public static
            R
            IfHasValue<T, R>(this T nullable, Func<T, R> ifHasValue, Func<R> ifNull)
            where T : class
        {
            // Only one of the two functions is ever called.
            return nullable != null ? ifHasValue(nullable) : ifNull();
        }

        /// <summary>
        /// Returns the result of one of two functions depending on the return value of HasValue.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the value wrapped by the nullable.
        /// </typeparam>
        /// <typeparam name="R">
        /// The type returned by the function arguments.
        /// </typeparam>
        /// <param name="nullable">
        /// The object wrapping the nullable type.
        /// </param>
        /// <param name="ifHasValue">
        /// The function to run which takes the value wrapped by the nullable as an input and returns a black-box, arbitrary value.
        /// </param>
        /// <param name="ifNull">
        /// The function to run when the nullable is not set.
        /// </param>
        /// <returns>
        /// The resulting value of either ifHasValue or ifNull.
        /// </returns>
        public static
            R
            IfHasValue<T, R>(this T nullable, Func<T, R> ifHasValue, R ifNull)
        {
            // ifNull is a value, so it is already evaluated before this call, unlike the overload
            // that takes a function.
            return nullable != null ? ifHasValue(nullable) : ifNull;
        }

        /// <summary>
        /// Returns the result of one of two functions depending on the return value of HasValue.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the value wrapped by the nullable.
        /// </typeparam>
        /// <typeparam name="R">
        /// The type returned by the function arguments.
        /// </typeparam>
        /// <param name="nullable">
        /// The object wrapping the nullable type.
        /// </param>
        /// <param name="ifHasValue">
        /// The function to run which takes the value wrapped by the nullable as an input and returns a black-box, arbitrary value.
        /// </param>
        /// <returns>
        /// The resulting value of either ifHasValue or R initialized to its default value.
        /// </returns>
        public static
            R
            IfHasValue<T, R>(this T nullable, Func<T, R> ifHasValue)
            where T : class
        {
            // For a reference R the fallback is null. For a value type it is that type's zero
            // value.
            return nullable != null ? ifHasValue(nullable) : default(R);
        }

        /// <summary>
        /// Returns the result of one of two functions depending on the return value of HasValue.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the value wrapped by the nullable.
        /// </typeparam>
        /// <param name="nullable">
        /// The object wrapping the nullable type.
        /// </param>
        /// <param name="ifHasValue">
        /// The function to run which takes the value wrapped by the nullable as an input and returns a black-box, arbitrary value.
        /// </param>
        /// <param name="ifNull">
        /// The function to run when the nullable is not set.
        /// </param>
        public static
            void
            IfHasValue<T>(this T nullable, Action<T> ifHasValue, Action ifNull)
        {
            // For unconstrained value types this is never true, so ifNull runs only for null
            // references or empty Nullable values.
            if (nullable == null)
            {
                ifNull();
            }
            else
            {
                ifHasValue(nullable);
            }
        }

        /// <summary>
        /// Returns the result of one of two functions depending on the return value of HasValue.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the value wrapped by the nullable.
        /// </typeparam>
        /// <param name="nullable">
        /// The object wrapping the nullable type.
        /// </param>
        /// <param name="ifHasValue">
        /// The function to run which takes the value wrapped by the nullable as an input and returns a black-box, arbitrary value.
        /// </param>
        public static
            void
            IfHasValue<T>(this T nullable, Action<T> ifHasValue)
        {
            // Nothing runs when the value is null.
            if (nullable != null)
            {
                ifHasValue(nullable);
            }
        }
    }
}
