/*
 * Reads typed values out of a parsed JSON token. It uses the paired universal type to work out the
 * type of each property or array item it descends into. Each accessor casts the token to the shape
 * it expects, so calling one that does not fit the token throws an invalid cast.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using Utilities;

namespace TreeLanguage.Core.Cache
{
	public class JSONDataReader : IUniversalDataReader
	{
		public UniversalType Type { get; }

		public JToken Token { get; }

		public JSONDataReader(
			JToken token,
			UniversalType type)
		{
			Token = token ?? throw new ArgumentNullException(nameof(token));
			Type = type ?? throw new ArgumentNullException(nameof(type));
		}

		public JSONDataReader(string jsonString, UniversalType type)
			: this(ParseJToken(jsonString), type)
		{ }

		public static JToken ParseJToken(string json)
		{
			using (JsonReader reader = new JsonTextReader(new StringReader(json)))
			{
				// Dates stay as plain strings, so ReadString returns the text as it appears in the
				// JSON.
				reader.DateParseHandling = DateParseHandling.None;
				var token = JToken.Load(reader);
				// Drains the reader past the loaded value, so input that follows it is read as
				// well.
				while (reader.Read()) { }
				return token;
			}
		}

		public string ReadString()
		{
			return (string)((JValue)Token).Value;
		}

		public bool ReadBoolean()
		{
			return (bool)((JValue)Token).Value;
		}

		public double ReadNumber()
		{
			return Convert.ToDouble(((JValue)Token).Value);
		}

		public IUniversalDataReader ReadProperty(string name)
		{
			return new JSONDataReader(((JObject)Token)[name], ((UniversalObjectType)Type)[name].Type);
		}

		public ILinkedList<IUniversalDataReader> ReadArray()
		{
			var array = (JArray)Token;
			// Every item reader gets the list's item type.
			var itemType = ((UniversalListType)Type).ItemType;
			return array
				.AsCountable()
				.SelectAndCache(val => new JSONDataReader(val, itemType))
				.AsLinkedList(0);
		}
	}
}
