/*
 * Exercises the data layer that moves language values in and out of the program. The writers emit
 * a value as JSON, XML, a log line or builder text. The readers parse JSON strictly or
 * forgivingly, or pull values through factory hooks. Further tests cover the JSON Schema to type
 * mapping and the binary save and load of compiled top elements. Many tests hand program text to
 * TestContext and compare the text that comes out. ReadBack closes the loop by converting a
 * reader's value into a lambda value and writing it out again as compact JSON. Every temporary
 * file is deleted in a finally block, so a failed assertion leaves none behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TreeLanguage.Core;
using TreeLanguage.Core.Cache;
using TreeLanguage.Core.TypeChecking;
using TreeLanguage.Parsing;
using TreeLanguage.Utils;
using Utilities;
using Xunit;

namespace TreeLanguage.Tests
{
    /// <summary>
    /// The value writers and readers of Core/Cache, JSON Schema types, and saving compiled code.
    /// </summary>
    public class DataTests
    {
        private static readonly UniversalType Num = UniversalSimpleType.Number;
        private static readonly UniversalType Str = UniversalSimpleType.String;

        /// <summary>
        /// Builds an object type whose members follow the given name and type pairs in order, so
        /// Obj(("a", Num)) is an object with one number member a.
        /// </summary>
        private static UniversalObjectType Obj(params (string Name, UniversalType Type)[] members)
        {
            return new UniversalObjectType(members.Select(m => new UniversalObjectMember(m.Name, m.Type)).ToArray());
        }

        /// <summary>
        /// Reads the language value back through the reader and writes it out again as JSON.
        /// </summary>
        private static string ReadBack(IUniversalDataReader reader)
        {
            // The reader's value is converted to the lambda form and then written back through the
            // plain converter into a JSONDataWriter of the reader's own type. A reader passes only
            // if its data survives both conversions, and the conversion runs against a fresh
            // TestContext.
            var converter = PlainUniversalToLambdaConverter.Instance;
            var value = converter.ConvertValue(reader);
            var json = new StringWriter();
            // The text is read only after the using block has disposed the writer.
            using (var writer = new JSONDataWriter(json, reader.Type))
            {
                new PlainLambdaToUniversalConverter().ConvertValue(false, Substitutions.Empty, converter.ConvertType(reader.Type), value, writer).RunUnsafe(new TestContext()).ResultOrThrow();
            }
            return json.ToString();
        }

        /// <summary>
        /// Across these rows, numbers always carry a decimal part (42 becomes 42.0). A Maybe
        /// becomes an array of zero or one item. An Action becomes the value it returns.
        /// </summary>
        [Theory]
        [InlineData("42", Formatting.None, "42.0")]
        [InlineData("\"hi\"", Formatting.None, "\"hi\"")]
        [InlineData("True", Formatting.None, "true")]
        [InlineData("[1 2]", Formatting.None, "[1.0,2.0]")]
        [InlineData("#{x: 1 y: \"a\"}", Formatting.None, "{\"x\":1.0,\"y\":\"a\"}")]
        [InlineData("(Maybe.Just 5)", Formatting.None, "[5.0]")]
        [InlineData("Maybe.Nothing", Formatting.None, "[]")]
        [InlineData("(Action.Return 5)", Formatting.None, "5.0")]
        [InlineData("#{x: [1]}", Formatting.Indented, "{\n \"x\": [\n  1.0\n ]\n}")]
        public void JsonDataWriterWritesEachKindOfValue(string text, Formatting formatting, string json)
        {
            Assert.Equal(json, TestContext.ToJson(text, null, formatting));
        }

        [Theory]
        [InlineData(Formatting.None, "Info Execution Result: {\"x\":[1.0,2.0]}")]
        [InlineData(Formatting.Indented, "Info Execution Result: \n{\n \"x\": [\n  1.0,\n  2.0\n ]\n}")]
        public void JsonDataLoggerLogsTheResultOnceWhenTheValueIsComplete(Formatting formatting, string logged)
        {
            // Indentation = 1 gives one space per level in the indented row. The logger records
            // the result as one entry starting with Info Execution Result, and the value begins on
            // a new line only when indented.
            var context = new TestContext();
            TestContext.Write("#{x: [1 2]}", type => new JSONDataLogger(type, context) { Formatting = formatting, Indentation = 1 });
            // Carriage returns are dropped so the expected text matches whatever line endings the
            // platform writes.
            Assert.Equal(new[] { logged }, context.Logged.Select(line => line.Replace("\r", "")));
        }

        /// <summary>
        /// A one-member object whose member is "value" sits in its item element without one of its
        /// own.
        /// </summary>
        [Theory]
        [InlineData("[#{a: 1 b: [\"x\" \"y\"]} #{a: 2 b: []}]", "<rows>\n  <row>\n    <a>1</a>\n    <b>x</b>\n    <b>y</b>\n  </row>\n  <row>\n    <a>2</a>\n  </row>\n</rows>")]
        [InlineData("[#{value: 1} #{value: 2}]", "<rows>\n  <row>1</row>\n  <row>2</row>\n</rows>")]
        public void XmlDataWriterWritesTheFileWithItsRootAndItemNames(string text, string xml)
        {
            // Path.GetTempFileName creates an empty file, and the XmlDataWriter then writes to
            // that path; the finally block removes it whatever the outcome.
            var path = Path.GetTempFileName();
            try
            {
                // The writer is disposed before the file is read. In the first row each item of b
                // becomes its own <b> element, while the empty list b of the second row writes no
                // element.
                TestContext.Write(text, type => new XmlDataWriter(type, path, "rows", "row")).Dispose();
                Assert.Equal("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" + xml, File.ReadAllText(path).Replace("\r", ""));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void JsonDataWriter2FactoryBuildsItsText()
        {
            // The builder text shows names and strings unquoted, with spaces around brackets. The
            // expected string must match exactly, trailing spaces included.
            var factory = new JSONDataWriter2Factory();
            TestContext.Write("#{a: 1 b: [\"x\" \"y\"]}", type => new JSONItemWriter(factory, type, ""));
            Assert.Equal("{ a: 1 b: [ x y  ]  } ", factory.Builder.ToString());
        }

        /// <summary>
        /// Each writer walks JSONItem's cursor: a whole value goes through, and a call the type does
        /// not allow at that point fails. None can be cloned.
        /// </summary>
        [Theory]
        [InlineData("Json")]
        [InlineData("Debug")]
        [InlineData("Dummy")]
        public void WritersFollowTheTypeAndRefuseCallsOutOfOrder(string kind)
        {
            // Each kind of writer is first driven through a whole list of objects holding a nested
            // list. It is then checked on fresh instances for calls that the one-member object
            // type does not allow.
            Func<UniversalType, IUniversalDataWriter> create = type =>
                kind == "Json" ? new JSONDataWriter(new StringWriter(), type)
                : kind == "Debug" ? new DebugDataWriter(type)
                : (IUniversalDataWriter)new DummyDataWriter(type);
            TestContext.Write("[#{a: 1 b: [\"x\"]}]", create);

            var type = Obj(("a", Num));
            // PropertyName before StartObject and StartArray on an object type fail with different
            // exception types, and both are pinned here.
            Assert.Throws<NotSupportedException>(() => create(type).PropertyName("a"));
            Assert.Throws<InvalidCastException>(() => create(type).StartArray());
            var writer = create(type);
            // After StartObject only a property name is allowed, so a value or EndArray is
            // refused. Clone is refused as well.
            writer.StartObject();
            Assert.Throws<NotSupportedException>(() => writer.Value(1.0));
            Assert.Throws<NotSupportedException>(() => writer.EndArray());
            Assert.Throws<NotSupportedException>(() => writer.Clone());
        }

        [Theory]
        [InlineData("42")]
        [InlineData("\"2020-01-01T00:00:00\"")]
        [InlineData("False")]
        [InlineData("[[1] []]")]
        [InlineData("#{x: 1 y: [\"a\" \"b\"]}")]
        public void AValueWrittenToJsonReadsBackTheSame(string text)
        {
            // The written JSON is the reference. Reading it back with either reader and rewriting
            // it must give the same text, using the type that Write reports for the value.
            var json = new StringWriter();
            var type = TestContext.Write(text, t => new JSONDataWriter(json, t)).Type;
            Assert.Equal(json.ToString(), ReadBack(new JSONDataReader(json.ToString(), type)));
            Assert.Equal(json.ToString(), ReadBack(new ForgivingJsonDataReader(json.ToString(), type)));
        }

        [Fact]
        public void ForgivingReaderAcceptsNullsSingleValuesAndTheOldNullableForm()
        {
            // The forgiving reader fills a null or missing number with 0.0 and a null or missing
            // string with "". It wraps a lone value in a one-item list, reads null as an empty
            // list and drops nulls inside a list. It also puts a lone value into a one-member
            // object's "value" member.
            var list = new UniversalListType(Num);
            Assert.Equal("{\"x\":0.0,\"y\":\"\"}", ReadBack(new ForgivingJsonDataReader("{\"x\":null,\"y\":null}", Obj(("x", Num), ("y", Str)))));
            Assert.Equal("{\"x\":0.0}", ReadBack(new ForgivingJsonDataReader("{}", Obj(("x", Num)))));
            Assert.Equal("[5.0]", ReadBack(new ForgivingJsonDataReader("5", list)));
            Assert.Equal("[]", ReadBack(new ForgivingJsonDataReader("null", list)));
            Assert.Equal("[1.0,2.0]", ReadBack(new ForgivingJsonDataReader("[1,null,2]", list)));
            Assert.Equal("{\"value\":5.0}", ReadBack(new ForgivingJsonDataReader("5", Obj(("value", Num)))));
            // A missing or null nested object is filled member by member with the same defaults.
            var nested = Obj(("o", Obj(("x", Num), ("s", Str))));
            Assert.Equal("{\"o\":{\"x\":0.0,\"s\":\"\"}}", ReadBack(new ForgivingJsonDataReader("{}", nested)));
            Assert.Equal("{\"o\":{\"x\":0.0,\"s\":\"\"}}", ReadBack(new ForgivingJsonDataReader("{\"o\":null}", nested)));
        }

        /// <summary>
        /// Each row reads a list of numbers, except the object row, which lacks its member "x".
        /// </summary>
        [Theory]
        [InlineData("[1,", typeof(JsonReaderException))]
        [InlineData("[1] [2]", typeof(JsonReaderException))]
        [InlineData("5", typeof(InvalidCastException))]
        [InlineData("{\"a\":[1]}", typeof(ArgumentNullException))]
        public void StrictReaderRefusesDataOfAnotherShape(string json, Type error)
        {
            // Rows fail as follows. A cut-off array and trailing data fail in Json.NET's reader,
            // and a lone number where a list is expected fails a cast, unlike the forgiving
            // reader. An object without its member x gives ArgumentNullException.
            var type = json.StartsWith("{") ? (UniversalType)Obj(("x", new UniversalListType(Num))) : new UniversalListType(Num);
            // Record.Exception gives null when nothing is thrown, which also fails IsType, so each
            // row must throw exactly its listed type.
            Assert.IsType(error, Record.Exception(() => ReadBack(new JSONDataReader(json, type))));
        }

        /// <summary>
        /// Answers each row's number from the Exp items' callbacks and every string from the
        /// factory's own ReadString hook.
        /// </summary>
        private class RowsFactory : JSONItemFactory
        {
            public override JSONRoot CreateRoot(UniversalType type, string name)
            {
                // The expectation chain starts an array whose members are the numbers 1 and 2.
                // Each member starts an object whose property reads its number from the callback,
                // so the first row's n is 1.0 and the second's is 2.0.
                var root = new ExpJSONRoot(this, type, name);
                root.ExpStartArray(array => array.ExpMembers(new[] { 1.0, 2.0 }.AsLinkedList(), (number, member) =>
                    member.ExpStartObject(row => row.ExpPropertyName(property => property.ExpReadNumber(() => number)))));
                StartRoot(root);
                return root;
            }

            /// <summary>
            /// Uppercases the member's name, so member s reads as "S" in every row. The cast
            /// requires each string member to be a named one.
            /// </summary>
            public override string ReadString(JSONMember member) => ((JSONNamedMember)member).Name.ToUpper();
        }

        [Theory]
        [InlineData("JSONItemReader")]
        [InlineData("DataReader")]
        public void ItemReadersReadThroughTheFactoryHooks(string kind)
        {
            var type = new UniversalListType(Obj(("n", Num), ("s", Str)));
            // Both readers must give the same JSON from the same factory: numbers from the Exp
            // callbacks and "S" from ReadString.
            var reader = kind == "DataReader"
                ? (IUniversalDataReader)new DataReader(new RowsFactory(), type, "rows")
                : new JSONItemReader(new RowsFactory(), type, "rows");
            Assert.Equal("[{\"n\":1.0,\"s\":\"S\"},{\"n\":2.0,\"s\":\"S\"}]", ReadBack(reader));
        }

        [Fact]
        public void WriteToCopiesAJsonReaderIntoAnXmlWriterOfTheSameType()
        {
            var type = Obj(("a", Num), ("b", new UniversalListType(Str)));
            var path = Path.GetTempFileName();
            try
            {
                using (var writer = new XmlDataWriter(type, path, "top", "item"))
                {
                    // The JSON lists b before a, yet the XML follows the type's member order, a
                    // then b. Under the root "top", the object's members sit directly, with no
                    // item element.
                    new JSONDataReader("{\"b\":[\"x\"],\"a\":1}", type).WriteTo(writer);
                }
                Assert.Equal("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<top>\n  <a>1</a>\n  <b>x</b>\n</top>", File.ReadAllText(path).Replace("\r", ""));

                // WriteTo compares the reader's and writer's types and refuses a Number reader
                // paired with a String writer.
                var error = Assert.Throws<ArgumentException>(() => new JSONDataReader("1", Num).WriteTo(new DummyDataWriter(Str)));
                Assert.Equal("Source and target types are not the same.", error.Message);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Theory]
        [InlineData("{\"type\":\"object\",\"required\":[\"a\"],\"properties\":{\"a\":{\"type\":\"integer\"},\"b\":{\"type\":\"string\"}}}", "{ a: Number, b: String }")]
        [InlineData("{\"type\":\"object\",\"optionals\":\"list\",\"required\":[\"a\"],\"properties\":{\"a\":{\"type\":\"integer\"},\"b\":{\"type\":\"string\"},\"c\":{\"type\":\"array\",\"items\":{\"type\":\"boolean\"}}}}", "{ a: Number, b: [ String ], c: [ Boolean ] }")]
        [InlineData("{\"type\":\"array\",\"items\":{\"type\":\"object\",\"optionals\":\"list\",\"properties\":{\"a\":{\"type\":\"string\"}}}}", "[ { a: String } ]")]
        public void FromJsonSchemaMapsEachSchemaType(string schema, string type)
        {
            // Integer maps to Number, and a member outside "required" stays String in the first
            // row. With the extension keyword "optionals" set to "list", b becomes [ String ]
            // while c, already an array, stays [ Boolean ]. In the third row, which has no
            // "required", a stays String.
            Assert.Equal(type, UniversalType.FromJsonSchema(schema).ToString());
        }

        [Fact]
        public void FromJsonSchemaGivesAnObjectTypeWithANumberMember()
        {
            var type = UniversalType.FromJsonSchema("{\"type\":\"object\",\"properties\":{\"a\":{\"type\":\"number\"}}}");
            // Number also maps to Number, and here this is checked with IsSameAs against a built
            // type rather than by text.
            Assert.True(type.IsSameAs(Obj(("a", Num)), false));
        }

        [Theory]
        [InlineData("{\"type\":\"object\",\"properties\":{\"self\":{\"$ref\":\"#\"}}}", "Recursive JSON shema is not supported.")]
        [InlineData("{\"type\":\"array\"}", "Array must have a single item (Parameter 'schema')")]
        [InlineData("{\"type\":\"array\",\"items\":[{\"type\":\"string\"},{\"type\":\"number\"}]}", "Array must have a single item (Parameter 'schema')")]
        [InlineData("{\"properties\":{}}", "Json schema must have a type.")]
        public void FromJsonSchemaRefusesSchemasItCannotMap(string schema, string message)
        {
            // Only the message of whatever is thrown is compared. Refused are a $ref back to the
            // root, an array with no items or with two, and a schema without a type.
            Assert.Equal(message, Record.Exception(() => UniversalType.FromJsonSchema(schema)).Message);
        }

        /// <summary>
        /// A module mixing a class with its implementation, a new type with a constant, an object,
        /// a do block and an abstraction with &amp; and * marked parameters, so saving carries
        /// several kinds of top element.
        /// </summary>
        private const string Module = @"
!class Describe a {
    Describe.Name :: (a -> STRING)
}
!implement Describe NUM {
    Describe.Name :: (NUM -> STRING) = \x.""number""
}
!type Meters = NUM {
    Meters.Zero :: Meters = !set 0
}
P = #{x: 1 y: [True]}
D = { (Action.Return 2) -> x (Action.Return (x * 10)) }
F = \&a *b.(a + b)
";

        /// <summary>
        /// Adds the elements to a builder over the built-in environment and returns that builder as
        /// the environment.
        /// </summary>
        private static ITypeEnvironment Build(IEnumerable<ICodedTopElement> elements)
        {
            var builder = TypeEnvironment.ToBuilder(BuiltInEnvironment.Instance);
            builder.AddTopElements(elements);
            return builder;
        }

        [Fact]
        public void SavedCompiledCodeReadsBackTheSameElements()
        {
            var elements = LambdaCompiler.CompileTopElements(InternalTermSource.Generator, Module);
            var path = Path.GetTempFileName();
            try
            {
                PlainEnvironment.Serialize(path, elements);
                var read = PlainEnvironment.Deserialize(path);

                // The loaded elements must keep their code text in the same order. Each term must
                // also give the same JSON in an environment built from them as in one built from
                // the originals.
                Assert.Equal(elements.Select(e => ((ICodedElement)e).Code), read.Select(e => ((ICodedElement)e).Code));
                var environment = Build(read);
                foreach (var term in new[] { "(Describe.Name 5)", "P", "D", "(F 1 2)" })
                {
                    Assert.Equal(TestContext.ToJson(term, Build(elements)), TestContext.ToJson(term, environment));
                }
                // One result is also pinned to fixed text: P's object with x and y.
                Assert.Equal("{\"x\":1.0,\"y\":[true]}", TestContext.ToJson("P", environment));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ASavedFileHoldingAnotherTypeIsRefused()
        {
            var path = Path.GetTempFileName();
            try
            {
                using (var stream = File.Create(path))
                {
                    // Writes a System.Version with BinaryFormatter. Deserialize refuses that type
                    // by name with SerializationException.
                    new BinaryFormatter().Serialize(stream, new Version(1, 2));
                }
                var error = Assert.Throws<SerializationException>(() => PlainEnvironment.Deserialize(path));
                Assert.Equal("Type not allowed: 'System.Version'", error.Message);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
