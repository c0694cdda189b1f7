// Stand-in for JSchema and JSchemaType of the package Newtonsoft.Json.Schema, which may not be used
// here (AGPL or paid). Only the members Core/Cache/Types.cs calls; the schema text is read with
// Newtonsoft.Json's JObject, and "$ref" pointers within the document resolve to the same schema.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Newtonsoft.Json.Schema
{
	/// <summary>
	/// These members are numbered 0 to 7 in order, whereas Json.NET Schema declares JSchemaType as
	/// a flags enum (String 1, Number 2, Integer 4 and so on). A "type" written as an array is also
	/// skipped by Read below and leaves Type null, where that library would combine the flags.
	/// </summary>
	public enum JSchemaType
	{
		None,
		String,
		Number,
		Integer,
		Boolean,
		Object,
		Array,
		Null
	}

	public class JSchema
	{
		public JSchemaType? Type { get; private set; }
		public IList<JSchema> Items { get; } = new List<JSchema>();
		public IDictionary<string, JSchema> Properties { get; } = new Dictionary<string, JSchema>();
		public IList<string> Required { get; } = new List<string>();
		public IDictionary<string, JToken> ExtensionData { get; } = new Dictionary<string, JToken>();

		private static readonly string[] Keywords = { "type", "items", "properties", "required", "$ref" };

		public static JSchema Parse(string json)
		{
			var root = JObject.Parse(json);
			return Read(root, root, new Dictionary<JToken, JSchema>());
		}

		private static JSchema Read(JObject token, JObject root, Dictionary<JToken, JSchema> read)
		{
			if (token["$ref"] is JValue reference)
			{
				var path = ((string)reference).TrimStart('#').Split('/', StringSplitOptions.RemoveEmptyEntries);
				JToken target = root;
				foreach (var part in path)
					target = target[part.Replace("~1", "/").Replace("~0", "~")]
						?? throw new ArgumentException("Unresolved schema reference " + reference);
				token = (JObject)target;
			}
			if (read.TryGetValue(token, out var known))
				return known;
			var schema = new JSchema();
			read.Add(token, schema);
			if (token["type"] is JValue type)
				schema.Type = (JSchemaType)Enum.Parse(typeof(JSchemaType), (string)type, true);
			if (token["items"] is JObject item)
				schema.Items.Add(Read(item, root, read));
			else if (token["items"] is JArray items)
				foreach (JObject each in items)
					schema.Items.Add(Read(each, root, read));
			if (token["properties"] is JObject properties)
				foreach (var property in properties.Properties())
					schema.Properties.Add(property.Name, Read((JObject)property.Value, root, read));
			if (token["required"] is JArray required)
				foreach (var name in required.Values<string>())
					schema.Required.Add(name);
			foreach (var property in token.Properties().Where(p => !Keywords.Contains(p.Name)))
				schema.ExtensionData.Add(property.Name, property.Value);
			return schema;
		}
	}
}
