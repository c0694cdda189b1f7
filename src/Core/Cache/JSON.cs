/*
 * Supplies two JSON item factories and a writer built on one of them. JSONDataWriter2Factory hooks
 * the factory callbacks to append a rough text trace of arrays, objects, member names and values
 * to a StringBuilder, while still creating items through the base factory. JSONWriterFactory
 * forwards start, end, property-name and value callbacks to a Newtonsoft JsonTextWriter over a
 * caller-supplied TextWriter and exposes its formatting settings. JSONDataWriter pairs a
 * JSONItemWriter with its own JSONWriterFactory and disposes that factory, and with it the text
 * writer, when it is disposed.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Text;

namespace TreeLanguage.Core.Cache
{
    public class JSONDataWriter2Factory : JSONItemFactory
    {
        /// <summary>
        /// Holds the trace; member names and string values are appended without quotes and each
        /// value is followed by a space, so the text is a readable outline rather than valid JSON.
        /// </summary>
        public readonly StringBuilder Builder = new StringBuilder();

        public override JSONArray CreateArray(UniversalListType type, JSONMember parent)
        {
            Builder.Append("[ ");
            return base.CreateArray(type, parent);
        }

        public override JSONObject CreateObject(UniversalObjectType type, JSONMember parent)
        {
            Builder.Append("{ ");
            return base.CreateObject(type, parent);
        }

        public override JSONObjectMember CreateObjectMember(UniversalType type, JSONObject parent, string name)
        {
            Builder.Append(name + ": ");
            return base.CreateObjectMember(type, parent, name);
        }

        public override void EndObject(JSONObject jsonObject)
        {
            Builder.Append(" } ");
        }

        public override void EndArray(JSONArray jsonArray)
        {
            Builder.Append(" ] ");
        }

        public override void WriteValue(JSONMember member, string value)
        {
            Builder.Append(value.ToString() + " ");
        }

        public override void WriteValue(JSONMember member, double value)
        {
            Builder.Append(value.ToString() + " ");
        }

        public override void WriteValue(JSONMember member, bool value)
        {
            Builder.Append(value.ToString() + " ");
        }

        public override void WriteNull(JSONMember member)
        {
            Builder.Append("null ");
        }
    }

    public class JSONWriterFactory : JSONItemFactory, IDisposable
    {
        /// <summary>
        /// Once set, later Dispose calls skip closing the writers.
        /// </summary>
        bool _Disposed;
        public readonly TextWriter TextWriter;
        public readonly JsonTextWriter JsonWriter;

        /// <summary>
        /// These settings pass straight through to the JsonTextWriter, so a change applies to
        /// output written after it.
        /// </summary>
        public Formatting Formatting { get => JsonWriter.Formatting; set => JsonWriter.Formatting = value; }
        public int Indentation { get => JsonWriter.Indentation; set => JsonWriter.Indentation = value; }
        public char IndentChar { get => JsonWriter.IndentChar; set => JsonWriter.IndentChar = value; }

        public JSONWriterFactory(TextWriter textWriter)
        {
            TextWriter = textWriter;
            JsonWriter = new JsonTextWriter(textWriter);
        }

        public override void StartArray(JSONArray jsonArray)
        {
            JsonWriter.WriteStartArray();
        }

        public override void EndArray(JSONArray jsonArray)
        {
            JsonWriter.WriteEndArray();
        }

        public override void StartObject(JSONObject jsonObject)
        {
            JsonWriter.WriteStartObject();
        }

        public override void EndObject(JSONObject jsonObject)
        {
            JsonWriter.WriteEndObject();
        }

        /// <summary>
        /// Only the property name is written here; the member's value follows through the next
        /// value, null or start callback.
        /// </summary>
        public override void StartObjectMember(JSONObjectMember jsonObjectMember)
        {
            JsonWriter.WritePropertyName(jsonObjectMember.Name);
        }

        public override void WriteValue(JSONMember member, string value)
        {
            JsonWriter.WriteValue(value);
        }

        public override void WriteValue(JSONMember member, double value)
        {
            JsonWriter.WriteValue(value);
        }

        public override void WriteValue(JSONMember member, bool value)
        {
            JsonWriter.WriteValue(value);
        }

        public override void WriteNull(JSONMember member)
        {
            JsonWriter.WriteNull();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Closing the JSON writer first flushes its pending output before the text writer is
        /// disposed.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!_Disposed && disposing)
            {
                JsonWriter.Close();
                TextWriter.Dispose();
            }
            _Disposed = true;
        }
    }

    public class JSONDataWriter : JSONItemWriter
    {
        protected readonly JSONWriterFactory Factory;
        public Formatting Formatting { get => Factory.Formatting; set => Factory.Formatting = value; }
        public int Indentation { get => Factory.Indentation; set => Factory.Indentation = value; }
        public char IndentChar { get => Factory.IndentChar; set => Factory.IndentChar = value; }

        /// <summary>
        /// Passes an empty name to the base writer and keeps the factory so formatting settings and
        /// disposal can reach it.
        /// </summary>
        private JSONDataWriter(JSONWriterFactory factory, UniversalType type)
            : base(factory, type, "")
        {
            Factory = factory;
        }

        public JSONDataWriter(TextWriter textWriter, UniversalType type)
            : this(new JSONWriterFactory(textWriter), type)
        {
        }

        /// <summary>
        /// Disposing the factory also disposes the TextWriter given to the public constructor, so
        /// the caller hands over ownership of it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Factory.Dispose();
            base.Dispose(disposing);
        }
    }
}
