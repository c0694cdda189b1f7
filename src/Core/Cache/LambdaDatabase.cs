/*
 * Adds a lookup-or-create helper for databases of elements.
 */
using TreeLanguage.Core.Cache;
using TreeLanguage.Core.Runtime;
using Utilities;

namespace TreeLanguage.Core.Cache
{
    public static class LambdaDatabase
    {
        /// <summary>
        /// An unknown name is added with expectedType. An existing element is kept only when its
        /// type matches, with member names compared unless ignoreNames is set; otherwise the
        /// selector yields null, which WhenNotNull drops.
        /// </summary>
        public static IMaybe<DatabaseElement> GetOrAdd(this IUniversalDatabase<DatabaseElement> database, string name, UniversalType expectedType, bool ignoreNames) =>
            Maybe.WhenNotNull(
                Union.Else(
                    Maybe.Select(
                        database.TryGetValue(name),
                        (existingElement) => existingElement.UniversalType.IsSameAs(expectedType, ignoreNames) ? existingElement : null),

                    () => database.Add(name, expectedType)));
    }
}
