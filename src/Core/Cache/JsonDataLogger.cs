/*
 * Writes a value as JSON into an in-memory StringWriter; once the last item is written it stores
 * the text in ExecutionResult and logs it at info level, starting on a new line when output is
 * indented.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using TreeLanguage.Utils;
using Utilities;

namespace TreeLanguage.Core.Cache
{
    public class JSONDataLogger : JSONDataWriter
    {
        private readonly IThreadLogger Logger;

        public JSONDataLogger(UniversalType type, IThreadLogger logger)
            : base(new StringWriter(), type)
        {
            Logger = logger;
        }
        public string ExecutionResult { get; private set; }
        protected override void OnLastItemWritten()
        {
            ExecutionResult = Factory.TextWriter.ToString();
            Logger.Log(LogType.Info, "Execution Result: " + (Formatting == Formatting.Indented ? Environment.NewLine : "") + ExecutionResult);
            base.OnLastItemWritten();
        }
    }
}
