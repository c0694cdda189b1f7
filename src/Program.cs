using System;
using Newtonsoft.Json;
using Utilities;
using TreeLanguage.Utils;
using TreeLanguage.Core;
using TreeLanguage.Core.Runtime;
using TreeLanguage.Core.TypeChecking;
using TreeLanguage.Parsing;
using TreeLanguage.Core.Cache;

namespace TreeLanguage
{
    /// <summary>
    /// Exception type with no members; nothing shown throws it.
    /// </summary>
    public class DontUseThisFuckException : Exception
    {
        public DontUseThisFuckException()
        {
        }
    }

    /// <summary>
    /// Handles boot.  Starts the app instance
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // Create the instance
            var instance = new Instance();
            // Run the read-eval-print loop
            instance.Run();
        }
    }
}
