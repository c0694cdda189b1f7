/*
 * Writes JSON-shaped data as an indented XML file by pairing the base JSON item writer with an
 * XmlJsonItemFactory that emits the elements. Only the file-name constructor is public. It creates
 * or truncates the file, opens a UTF-8 writer that emits a byte order mark, and layers an
 * XmlWriter over it. Both writers are disposed together with this object.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using TreeLanguage.Core;
using TreeLanguage.Core.Runtime;

namespace TreeLanguage.Core.Cache
{
    public class XmlDataWriter : JSONItemWriter
    {
        private readonly XmlWriter XmlWriter;
        private readonly TextWriter TextWriter;

        /// <summary>
        /// The same XmlWriter goes to both the factory and this class, so the factory's output and
        /// this class's disposal act on one writer.
        /// </summary>
        private XmlDataWriter(
            UniversalType type,
            XmlWriter xmlWriter,
            String rootName = XmlJsonItemFactory.DEFAULT_ROOT_NAME,
            string itemName = XmlJsonItemFactory.DEFAULT_ITEM_NAME)
                : base(new XmlJsonItemFactory(xmlWriter, type, rootName, itemName), type, rootName)
        {
            XmlWriter = xmlWriter;
        }

        private XmlDataWriter(
            UniversalType type,
            TextWriter textWriter,
            String rootName = XmlJsonItemFactory.DEFAULT_ROOT_NAME,
            string itemName = XmlJsonItemFactory.DEFAULT_ITEM_NAME)
                : this(type, CreateWriter(textWriter), rootName, itemName) =>
                    TextWriter = textWriter;

        public XmlDataWriter(
            UniversalType type,
            String fileName,
            String rootName = XmlJsonItemFactory.DEFAULT_ROOT_NAME,
            string itemName = XmlJsonItemFactory.DEFAULT_ITEM_NAME)
                : this(
                    type,
                    new StreamWriter(System.IO.File.Open(fileName, FileMode.Create), new UTF8Encoding(true)),
                    rootName,
                    itemName)
        {
        }

        /// <summary>
        /// With CheckCharacters off, characters invalid in XML are written without an exception.
        /// Entitizing newlines keeps line breaks inside values from being normalised away when the
        /// XML is read back.
        /// </summary>
        private static XmlWriter CreateWriter(TextWriter textWriter) =>
            XmlWriter.Create(
                textWriter,
                new XmlWriterSettings
                {
                    NewLineHandling = NewLineHandling.Entitize,
                    CheckCharacters = false,
                    Indent = true
                });

        /// <summary>
        /// Disposes the XmlWriter before the TextWriter so buffered XML is flushed into the stream
        /// before the stream closes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            this.XmlWriter.Dispose();
            this.TextWriter.Dispose();
            base.Dispose(disposing);
        }
    }
}
