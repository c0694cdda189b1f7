using System.Collections.Generic;

namespace TreeLanguage.Test
{
    /// <summary>
    /// Provides global storage for all items in the environment
    /// </summary>
    public class WeirdEnvironment
    {
        #region Data Members

        /// <summary>
        /// Shared list of code sources. It is a plain List with no locking.
        /// </summary>
        public readonly List<ICodeSource> Sources = new List<ICodeSource>();

        #endregion
    }
}
