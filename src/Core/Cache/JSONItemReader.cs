/*
 * Reads a stored value through a JSONMember cursor. Scalar reads pull the member's value with
 * ReadValue. Property and array reads step into child members through StartObject or StartArray
 * and wrap each child in a new reader, so a read walks the member tree in the shape the caller
 * asks for.
 */
using System;
using System.Linq;
using Utilities;
using Newtonsoft.Json.Linq;

namespace TreeLanguage.Core.Cache
{
    public class JSONItemReader : IUniversalDataReader
    {
        private readonly UniversalType _Type;
        public UniversalType Type
        {
            get
            {
                return _Type;
            }
        }

        readonly JSONMember Member;
        /// <summary>
        /// The reader's Type comes from the member, so every child reader reports the type its own
        /// member carries.
        /// </summary>
        private JSONItemReader(JSONMember member)
        {
            _Type = member.Type;
            Member = member;
        }

        public JSONItemReader(JSONRoot root) : this((JSONMember)root)
        { }

        public JSONItemReader(JSONItemFactory factory, UniversalType type, string name)
            : this(factory.CreateRoot(type, name))
        { }

        public string ReadString()
        {
            string val;
            Member.ReadValue(out val);
            return val;
        }

        public bool ReadBoolean()
        {
            bool val;
            Member.ReadValue(out val);
            return val;
        }

        public double ReadNumber()
        {
            double val;
            Member.ReadValue(out val);
            return val;
        }

        public IUniversalDataReader ReadProperty(string name)
        {
            // Each call asks the member for the named property's member, e.g. reading "a" then "b"
            // walks two levels down.
            return new JSONItemReader(Member.StartObject().PropertyName(name));
        }

        public ILinkedList<IUniversalDataReader> ReadArray()
        {
            // One reader is produced per array member, in the order the member lists them.
            return Member.StartArray().Members.Select(member => new JSONItemReader(member));
        }
    }
}
