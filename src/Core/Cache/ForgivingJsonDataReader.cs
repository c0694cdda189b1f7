using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Utilities;

namespace TreeLanguage.Core.Cache
{
    /// <summary>
    /// A JSON data reader that forgives if the object is not in the expected shape.
    /// </summary>
    /// <remarks>
    /// If reading an object property is tried and the object is not readable due to a wrong structure at runtime,
    /// the implementation will try to also accept the format that is given by JToken.FromObject.
    /// </remarks>
    public class ForgivingJsonDataReader : IUniversalDataReader
    {
        public UniversalType Type { get; }
        public JToken Token { get; }

        public ForgivingJsonDataReader(JToken token, UniversalType type)
        {
            Token = token;
            // Type is required because ReadProperty and ReadArray cast it to an object or list
            // type. Token may be null, and the read methods then return defaults.
            Type = type ?? throw new ArgumentNullException(nameof(type));
        }

        public ForgivingJsonDataReader(string jsonString, UniversalType type)
            : this(JSONDataReader.ParseJToken(jsonString), type)
        { }

        public string ReadString()
        {
            // A null JSON value reads as "". Objects and arrays read as their JSON text, and a
            // missing token also gives "".
            if (Token is JValue value)
                return value.Value == null ? "" : value.Value.ToString();
            return Token?.ToString() ?? "";
        }

        public bool ReadBoolean()
        {
            // Anything other than a JValue reads as false, and so does a null value.
            return Token is JValue value && Convert.ToBoolean(value.Value);
        }

        public double ReadNumber()
        {
            if (Token is JValue value)
                return Convert.ToDouble(value.Value);
            return 0.0f;
        }

        public IUniversalDataReader ReadProperty(string name)
        {
            // Type must be an object type. A property absent from the JSON gives a reader over a
            // null token, which reads as defaults.
            var prop = ((UniversalObjectType)Type)[name];
            var subToken = Token as JObject;
            if (subToken != null) {
                var subObjects = subToken[name];
                return new ForgivingJsonDataReader(subObjects, prop.Type);
            } else {
                // If the property name is value, then the object may have the old format of nullable serialization.
                if (name == "value")
                {
                    // The whole token is reused as the wrapped value, so a bare value still reads
                    // where a wrapper object is expected.
                    return new ForgivingJsonDataReader(Token, prop.Type);
                }
                else if (Token == null || Token.Type == JTokenType.Null || Token.Type == JTokenType.Undefined)
                {
                    // An object that is absent or null reads each of its properties as defaults.
                    return new ForgivingJsonDataReader((JToken)null, prop.Type);
                }
                else
                {
                    throw new InvalidOperationException("Token is not an object.");
                }
            }
        }
        /// <summary>
        /// Kinds not listed count as failing on null.
        /// </summary>
        private bool TypeFailsOnNull(UniversalType itemType)
        {
            switch (itemType.Kind) {
                case UniversalTypeKind.String:
                    return false;
                case UniversalTypeKind.Number:
                    return true;
                case UniversalTypeKind.Boolean:
                    return true;
                case UniversalTypeKind.List:
                    return false;
                case UniversalTypeKind.Object:
                    return true;
                case UniversalTypeKind.Tree:
                    return true;
            }
            return true;
        }

        public ILinkedList<IUniversalDataReader> ReadArray()
        {
            var itemType = ((UniversalListType)Type).ItemType;
            var arrayToken = Token as JArray;
            if (arrayToken != null)
            {
                Func<JToken, bool> filter;
                // Dropping nulls shortens the list and shifts positions. For example, [1, null, 2]
                // read as numbers gives two readers.
                if (TypeFailsOnNull(itemType)) {
                    filter = t => t != null && t.Type != JTokenType.Null && t.Type != JTokenType.Undefined;
                } else {
                    // Strings can be read from null, but objects will fail.
                    // We keep the nulls in the list.
                    filter = t => true;
                }
                var items = arrayToken.Where(filter).Select(val => new ForgivingJsonDataReader(val, itemType)).Cast<IUniversalDataReader>().ToList();
                return items.AsLinkedList();
            } else {
                // A missing or null token reads as an empty list. Any other non-array token
                // becomes a one-item list, so 5 reads as [5].
                if (Token == null || Token.Type == JTokenType.Null || Token.Type == JTokenType.Undefined)
                {
                    return LinkedList.Empty<IUniversalDataReader>();
                } else {
                    return LinkedList.Unit(new ForgivingJsonDataReader(Token, itemType) as IUniversalDataReader);
                }
            }
        }
    }
}
