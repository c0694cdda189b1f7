namespace TreeLanguage.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Provides operations for trees objects which implement one of the Tree interfaces.
    /// </summary>
    internal
        static
        class TreeExtensions
    {
        /// <summary>
        /// Only leaves are cached. Inner nodes are rebuilt every time, so a shared subtree is
        /// constructed again at every place it appears, while its leaves reuse one replacement.
        /// </summary>
        internal static
            RESULT
            InnerCachedTreeReplace<NODE, RESULT>(NODE root, Func<NODE, RESULT> replaceFunc, Func<IEnumerable<RESULT>, RESULT> constructFunc, Func<NODE, IEnumerable<NODE>> getChildren, Dictionary<NODE, RESULT> cache)
        {
            RESULT result;

            var children = getChildren(root);
            // A null or empty child list marks a leaf.
            if (children == null || !children.Any())
            {
                // Leaf identity comes from NODE's equality. Equal leaves share one result, and
                // replaceFunc is called once for each distinct leaf.
                if (!cache.TryGetValue(root, out result))
                {
                    result = replaceFunc(root);
                    // Add cannot throw on a duplicate here, because TryGetValue has just failed
                    // for this key.
                    cache.Add(root, result);
                }
            }
            else
            {
                // ToArray forces every child to be replaced before constructFunc runs, so
                // constructFunc gets a completed list in child order.
                var newChildren = children
                    .Select(child => InnerCachedTreeReplace(child, replaceFunc, constructFunc, getChildren, cache))
                    .ToArray();
                // constructFunc does not receive the node, so it sees only the child results.
                result = constructFunc(newChildren);
            }

            return result;
        }

        /// <summary>
        /// Replaces the leaves of a tree, reusing the replacement of leaves seen before, and rebuilds the structure from the replacements.
        /// </summary>
        /// <typeparam name="NODE">
        /// The type that should be replaced.
        /// </typeparam>
        /// <typeparam name="RESULT">
        /// The type that the nodes should be replaced by.
        /// </typeparam>
        /// <param name="root">
        /// The node to start the replacement at.
        /// </param>
        /// <param name="replaceFunc">
        /// The function to convert NODE to RESULT.
        /// </param>
        /// <param name="constructFunc">
        /// The function to put node replacements into a new structure.
        /// </param>
        /// <param name="getChildren">
        /// The function to get all childen of the current node.
        /// </param>
        /// <returns>
        /// The replaced structure of NODE's.
        /// </returns>
        internal
            static
            RESULT
            CachedTreeReplace<NODE, RESULT>(this NODE root, Func<NODE, RESULT> replaceFunc, Func<IEnumerable<RESULT>, RESULT> constructFunc, Func<NODE, IEnumerable<NODE>> getChildren)
        {
            // The cache lasts for one call, so leaves are shared within a tree but never across
            // calls.
            var cache = new Dictionary<NODE, RESULT>();

            return InnerCachedTreeReplace(root, replaceFunc, constructFunc, getChildren, cache);
        }
    }
}
