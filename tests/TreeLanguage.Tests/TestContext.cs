using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TreeLanguage.Core;
using TreeLanguage.Core.Cache;
using TreeLanguage.Parsing;
using TreeLanguage.Utils;
using Utilities;

namespace TreeLanguage.Tests
{
    /// <summary>
    /// A context like Instance's, that keeps what is logged instead of printing it.
    /// </summary>
    public class TestContext : IContext, IThreadLogger
    {
        public readonly List<string> Logged = new List<string>();

        public IThreadLogger Logger => this;

        public Task PrepareForExecution() => Task.FromResult(false);

        public Task PrepareForEdition() => Task.FromResult(false);

        public void Log(LogType type, string status, string message) => Logged.Add(type + " " + message);

        /// <summary>
        /// Compiles and prepares the term as Instance.Run does, and runs its value into the writer
        /// made for the converted type.
        /// </summary>
        public static T Write<T>(string text, Func<UniversalType, T> createWriter, ITypeEnvironment environment = null) where T : IUniversalDataWriter
        {
            var term = LambdaCompiler.CompileTerm(InternalTermSource.Generator, text);
            var prepared = TypeEnvironment.PrepareToRun(environment ?? BuiltInEnvironment.Instance, term, false);
            var type = Core.LambdaEnvironment.ExtraInfo.GetTermInfo(prepared.ExtraInfo, term).IndependentType;
            var converter = new PlainLambdaToUniversalConverter();
            var writer = createWriter(converter.ConvertType(prepared.Type.Substitutions, prepared.ExtraInfo, type));
            converter.ConvertValue(false, prepared.Type.Substitutions, type, prepared.Thunk, writer).RunUnsafe(new TestContext()).ResultOrThrow();
            return writer;
        }

        /// <summary>
        /// Runs the term in the environment and gives its value as JSON text.
        /// </summary>
        public static string ToJson(string text, ITypeEnvironment environment = null, Formatting formatting = Formatting.None)
        {
            var json = new StringWriter();
            Write(text, type => new JSONDataWriter(json, type) { Formatting = formatting, Indentation = 1 }, environment).Dispose();
            return json.ToString().Replace("\r", "");
        }
    }
}
