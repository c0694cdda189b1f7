/*
 * Translates the walk over JSON items into XML elements. A stack of encoded names tracks the
 * element name for the current position: object members push their name on start and pop it on
 * end, while objects and values write elements named by the top entry. For list types the root
 * name wraps the document and the item name names each element. An object in an array whose only
 * member is value is written as that value directly inside the item element.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Xml;
using TreeLanguage.Core;
using Utilities;
using TreeLanguage.Core.Runtime;

namespace TreeLanguage.Core.Cache
{
    public class XmlJsonItemFactory : JSONItemFactory
    {
        private readonly XmlWriter Writer;
        private readonly UniversalType Type;
        private readonly String RootName;

        public const String DEFAULT_ROOT_NAME = "root";
        public const String DEFAULT_ITEM_NAME = "item";
        public const String VALUE_NAME = "value";

        /// <summary>
        /// True when the top-level type is a list. This decides both the extra item name on the
        /// stack and the wrapping root element.
        /// </summary>
        private bool IsListType => Type.HighKind == UniversalTypeKind.List;

        private Stack<String> NameStack = new Stack<string>();

        public XmlJsonItemFactory(
            XmlWriter xmlWriter,
            UniversalType type,
            String rootName = DEFAULT_ROOT_NAME,
            String itemName = DEFAULT_ITEM_NAME)
        {
            Writer = xmlWriter;
            Type = type;
            RootName = rootName;
            PushToStack(rootName);

            if (IsListType)
            {
                PushToStack(itemName);
            }
        }

        /// <summary>
        /// XmlConvert.EncodeLocalName makes any member name a valid element name; for example, "a
        /// b" becomes "a_x0020_b".
        /// </summary>
        private void PushToStack(string name) => 
            NameStack.Push(XmlConvert.EncodeLocalName(name));

        public override void StartRoot(JSONRoot jsonRoot)
        {
            Writer.WriteStartDocument();
            if (IsListType)
            {
                // For a list, the root element is opened here because each array item becomes its
                // own element beneath it; otherwise the top-level object writes the root element
                // itself.
                Writer.WriteStartElement(RootName);
            }
        }

        public override void EndRoot(JSONRoot jsonRoot)
        {
            if (IsListType)
            {
                Writer.WriteEndElement();
            }

            Writer.WriteEndDocument();
            Writer.Close();
        }

        /// <summary>
        /// An object counts as a single value only when its one member is named value and it sits
        /// in an array. For example, [{value: 3}] writes &lt;item&gt;3&lt;/item&gt; with no inner
        /// element.
        /// </summary>
        private bool IsSingleValue(JSONObject jsonObject) =>
            jsonObject.Type.Members.Count == 1 &&
            jsonObject.Type.Members[0].Name == VALUE_NAME &&
            jsonObject.ParentMember is JSONArrayMember;

        public override void StartObject(JSONObject jsonObject)
        {
            if (!IsSingleValue(jsonObject))
            {
                Writer.WriteStartElement(NameStack.Peek());
            }
        }

        public override void EndObject(JSONObject jsonObject)
        {
            if (!IsSingleValue(jsonObject))
            {
                Writer.WriteEndElement();
            }
        }

        public override void StartObjectMember(JSONObjectMember jsonObjectMember)
        {
            // A member with no parent container always pushes its name. Skipping the push for a
            // single-value object makes its value use the enclosing item name.
            if (jsonObjectMember.ParentContainer == null || !IsSingleValue(jsonObjectMember.ParentContainer))
            {
                PushToStack(jsonObjectMember.Name);
            }
        }

        public override void EndObjectMember(JSONObjectMember jsonObjectMember)
        {
            // Mirrors the push condition in StartObjectMember exactly, so the stack stays
            // balanced.
            if (jsonObjectMember.ParentContainer == null || !IsSingleValue(jsonObjectMember.ParentContainer))
            {
                NameStack.Pop();
            }
        }

        /// <summary>
        /// Each scalar becomes its own element named by the top of the stack, and
        /// XmlWriter.WriteValue formats booleans and doubles in XML schema form, such as true.
        /// </summary>
        private void WriteValue<T>(T value)
        {
            Writer.WriteStartElement(NameStack.Peek());
            Writer.WriteValue(value);
            Writer.WriteEndElement();
        }

        public override void WriteValue(JSONMember member, bool value) => this.WriteValue(value);
        public override void WriteValue(JSONMember member, double value) => this.WriteValue(value);
        public override void WriteValue(JSONMember member, String value) => this.WriteValue(value);
    }
}
