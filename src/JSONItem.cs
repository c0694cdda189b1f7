/*
 * Models streaming JSON writing and reading as a chain of cursor objects: each call returns the
 * item on which the next call must be made. Every structural event is reported to a
 * JSONItemFactory whose hooks do nothing by default, so a subclass supplies the real output or
 * input. Members (a root, an object property or an array slot) hold one value, and once that value
 * is written or read they return to their parent container. Containers (objects and arrays) create
 * members, and when ended they return through the member they were opened from. Each item carries
 * a UniversalType that decides the type of any child it creates, and calls an item does not
 * support throw NotSupportedException.
 */
using System;
using Utilities;
using TreeLanguage.Core.Cache;

namespace TreeLanguage
{
    /// <summary>
    /// Creates every item and receives its start, end, write and read events. Each Create method
    /// builds the item and calls the matching Start hook before returning it, so an override sees
    /// the item before any child of it exists.
    /// </summary>
    public class JSONItemFactory
    {
        /// <summary>
        /// Shared instance whose hooks all do nothing. With it, writes are dropped and reads return
        /// an empty string, zero and false.
        /// </summary>
        public static readonly JSONItemFactory Default = new JSONItemFactory();

        public virtual JSONRoot CreateRoot(UniversalType type, string name)
        {
            var root = new JSONRoot(this, type, name);
            StartRoot(root);
            return root;
        }

        public virtual JSONArray CreateArray(UniversalListType type, JSONMember parent)
        {
            var array = new JSONArray(this, type, parent);
            StartArray(array);
            return array;
        }

        public virtual JSONObject CreateObject(UniversalObjectType type, JSONMember parent)
        {
            var obj = new JSONObject(this, type, parent);
            StartObject(obj);
            return obj;
        }

        public virtual JSONArrayMember CreateArrayMember(UniversalType type, JSONArray parent)
        {
            var member = new JSONArrayMember(this, type, parent);
            StartArrayMember(member);
            return member;
        }

        public virtual JSONObjectMember CreateObjectMember(UniversalType type, JSONObject parent, string name)
        {
            var member = new JSONObjectMember(this, type, parent, name);
            StartObjectMember(member);
            return member;
        }

        public virtual void StartRoot(JSONRoot jsonRoot) { }
        public virtual void StartArray(JSONArray jsonArray) { }
        public virtual void StartObject(JSONObject jsonObject) { }
        public virtual void StartArrayMember(JSONArrayMember jsonArrayMember) { }
        public virtual void StartObjectMember(JSONObjectMember jsonObjectMember) { }

        /// <summary>
        /// End hooks fire as members return and containers close. End events for arrays and objects
        /// fire before the end event of the member that holds them.
        /// </summary>
        public virtual void EndObject(JSONObject jsonObject) { }
        public virtual void EndArray(JSONArray jsonArray) { }
        public virtual void EndArrayMember(JSONArrayMember jsonArrayMember) { }
        public virtual void EndObjectMember(JSONObjectMember jsonObjectMember) { }        
        public virtual void EndRoot(JSONRoot jsonRoot) { }

        public virtual void WriteValue(JSONMember member, string value) { }
        public virtual void WriteValue(JSONMember member, double value) { }
        public virtual void WriteValue(JSONMember member, bool value) { }
        public virtual void WriteNull(JSONMember member) { }

        /// <summary>
        /// The default reads return fixed values whatever the member is, so a factory that reads
        /// real input must override all three.
        /// </summary>
        public virtual string ReadString (JSONMember member) { return ""; }
        public virtual double ReadNumber (JSONMember member) { return 0.0; }
        public virtual bool   ReadBoolean(JSONMember member) { return false; }
    }

    /// <summary>
    /// Base cursor. Every operation is virtual and throws unless the subclass for that position
    /// overrides it, so a call made in the wrong place, such as naming a property on an array,
    /// fails at once.
    /// </summary>
    public abstract class JSONItem
    {
        protected readonly JSONItemFactory Factory;

        /// <summary>
        /// Fixed at construction by each concrete subclass, so it tells which position in the chain
        /// this item occupies.
        /// </summary>
        public readonly JSONItemKind Kind;
        public readonly UniversalType Type;

        public JSONItem(JSONItemKind kind, JSONItemFactory factory, UniversalType type)
        {
            this.Kind = kind;
            this.Factory = factory;
            this.Type = type;
        }

        public virtual JSONObject StartObject()
        {
            throw new System.NotSupportedException();
        }

        public virtual JSONContainer EndObject()
        {
            throw new System.NotSupportedException();
        }

        public virtual JSONArray StartArray()
        {
            throw new System.NotSupportedException();
        }

        public virtual JSONContainer EndArray()
        {
            throw new System.NotSupportedException();
        }

        public virtual JSONMember PropertyName(string name)
        {
            throw new System.NotSupportedException();
        }

        public virtual JSONContainer WriteValue(string value)
        {
            throw new System.NotSupportedException();
        }

        public virtual JSONContainer WriteValue(double value)
        {
            throw new System.NotSupportedException();
        }

        public virtual JSONContainer WriteValue(bool value)
        {
            throw new System.NotSupportedException();
        }

        public virtual JSONContainer WriteNull()
        {
            throw new System.NotSupportedException();
        }

        public virtual JSONContainer ReadValue(out string value)
        {
            throw new System.NotSupportedException();
        }

        public virtual JSONContainer ReadValue(out double value)
        {
            throw new System.NotSupportedException();
        }

        public virtual JSONContainer ReadValue(out bool value)
        {
            throw new System.NotSupportedException();
        }
    }

    /// <summary>
    /// Holds the member it was opened from. EndObject and EndArray return through that member, so a
    /// container is expected to have a non-null parent member.
    /// </summary>
    public abstract class JSONContainer : JSONItem
    {
        public readonly JSONMember ParentMember;

        public JSONContainer(JSONItemKind kind, JSONItemFactory factory, UniversalType type, JSONMember parent)
            : base(kind, factory, type)
        {
            this.ParentMember = parent;
        }
    }

    /// <summary>
    /// A slot that takes exactly one value. It can open an object or array of its own type, or
    /// write or read a scalar, after which ReturnToContainer hands control back to the enclosing
    /// container.
    /// </summary>
    public class JSONMember : JSONItem
    {
        public readonly JSONContainer ParentContainer;

        public JSONMember(JSONItemKind kind, JSONItemFactory factory, UniversalType type, JSONContainer parentContainer)
            : base(kind, factory, type)
        {
            this.ParentContainer = parentContainer;
        }

        /// <summary>
        /// The base version only returns the parent, and the subclasses fire their End hook first.
        /// For a root the parent is null, so finishing a root ends the chain with null.
        /// </summary>
        public virtual JSONContainer ReturnToContainer()
        {
            return ParentContainer;
        }

        public override JSONObject StartObject()
        {
            // The cast requires the member's type to be an object type, and StartArray below
            // likewise requires a list type. Otherwise an InvalidCastException is thrown before
            // the factory is called.
            return Factory.CreateObject((UniversalObjectType)Type, this);
        }

        public override JSONArray StartArray()
        {
            return Factory.CreateArray((UniversalListType)Type, this);
        }

        public override JSONContainer WriteValue(string value)
        {
            Factory.WriteValue(this, value);
            return ReturnToContainer();
        }

        public override JSONContainer WriteValue(double value)
        {
            Factory.WriteValue(this, value);
            return ReturnToContainer();
        }

        public override JSONContainer WriteValue(bool value)
        {
            Factory.WriteValue(this, value);
            return ReturnToContainer();
        }

        public override JSONContainer WriteNull()
        {
            Factory.WriteNull(this);
            return ReturnToContainer();
        }

        /// <summary>
        /// Reads take the value from the factory and then close the member just as writes do, so
        /// one read uses up the member.
        /// </summary>
        public override JSONContainer ReadValue(out string value)
        {
            value = Factory.ReadString(this);
            return ReturnToContainer();
        }

        public override JSONContainer ReadValue(out double value)
        {
            value = Factory.ReadNumber(this);
            return ReturnToContainer();
        }

        public override JSONContainer ReadValue(out bool value)
        {
            value = Factory.ReadBoolean(this);
            return ReturnToContainer();
        }
    }

    public class JSONArrayMember : JSONMember
    {
        public new JSONArray ParentContainer
        {
            get { return (JSONArray)base.ParentContainer; }
        }

        public JSONArrayMember(JSONItemFactory factory, UniversalType type, JSONArray parent)
            : base(JSONItemKind.ArrayMember, factory, type, parent)
        {
        }

        /// <summary>
        /// Fires EndArrayMember before handing back the array, so each element ends once, either
        /// when its scalar is written or when its nested container is ended.
        /// </summary>
        public override JSONContainer ReturnToContainer()
        {
            Factory.EndArrayMember(this);
            return base.ReturnToContainer();
        }
    }

    public class JSONNamedMember : JSONMember
    {
        /// <summary>
        /// Property name for object members, and the name passed to CreateRoot for a root.
        /// </summary>
        public readonly string Name;

        public JSONNamedMember(JSONItemKind kind, JSONItemFactory factory, UniversalType type, JSONContainer parent, string name)
            : base(kind, factory, type, parent)
        {
            this.Name = name;
        }
    }

    public class JSONObjectMember : JSONNamedMember
    {
        public new JSONObject ParentContainer
        {
            get { return (JSONObject)base.ParentContainer; }
        }

        public JSONObjectMember(JSONItemFactory factory, UniversalType type, JSONObject parent, string name)
            : base(JSONItemKind.ObjectMember, factory, type, parent, name)
        {
        }

        public override JSONContainer ReturnToContainer()
        {
            // Fires EndObjectMember and returns the object, so further properties can be named on
            // the result.
            Factory.EndObjectMember(this);
            return base.ReturnToContainer();
        }
    }

    public class JSONRoot : JSONNamedMember
    {
        public JSONRoot(JSONItemFactory factory, UniversalType type, string name)
            : base(JSONItemKind.Root, factory, type, null, name)
        {
        }

        /// <summary>
        /// A root has no parent container, so after EndRoot fires the return value is null and
        /// nothing further can be chained.
        /// </summary>
        public override JSONContainer ReturnToContainer()
        {
            Factory.EndRoot(this);
            return base.ReturnToContainer();
        }
    }

    public class JSONObject : JSONContainer
    {
        public new UniversalObjectType Type
        {
            get { return (UniversalObjectType)base.Type; }
        }

        public JSONObject(JSONItemFactory factory, UniversalObjectType type, JSONMember parent)
            : base(JSONItemKind.Object, factory, type, parent)
        {
        }

        /// <summary>
        /// The property's type is looked up by name in the object type, so the name must be a field
        /// of that type. The returned member takes that property's value.
        /// </summary>
        public override JSONMember PropertyName(string name)
        {
            return Factory.CreateObjectMember(Type[name].Type, this, name);
        }

        /// <summary>
        /// Fires EndObject, then returns through the parent member, which fires its own End hook
        /// and yields the container above. Example: root, StartObject, PropertyName("a"),
        /// WriteValue(1), EndObject fires WriteValue, EndObjectMember, EndObject and EndRoot in
        /// that order and returns null.
        /// </summary>
        public override JSONContainer EndObject()
        {
            Factory.EndObject(this);
            return ParentMember.ReturnToContainer();
        }
    }

    public class JSONArray : JSONContainer
    {        
        /// <summary>
        /// The base list is always empty because elements are not recorded here, so a subclass that
        /// needs the elements overrides this.
        /// </summary>
        public virtual ILinkedList<JSONArrayMember> Members
        {
            get { return LinkedList.Empty<JSONArrayMember>(); }
        }

        public new UniversalListType Type
        {
            get { return (UniversalListType)base.Type; }
        }

        public JSONArray(JSONItemFactory factory, UniversalListType type, JSONMember parent)
            : base(JSONItemKind.Array, factory, type, parent)
        {
        }

        /// <summary>
        /// Each call creates a new element of the list's item type. Every scalar write and every
        /// container start below goes through it, so each value written on an array becomes a fresh
        /// element.
        /// </summary>
        public virtual JSONArrayMember Insert()
        {
            return Factory.CreateArrayMember(Type.ItemType, this);
        }

        public override JSONObject StartObject()
        {
            return Insert().StartObject();
        }

        public override JSONArray StartArray()
        {
            // Example: writing 1 and then 2 on an array makes two elements. Each one fires
            // StartArrayMember, WriteValue and EndArrayMember, and each call returns the array for
            // the next value.
            return Insert().StartArray();
        }

        public override JSONContainer WriteValue(string value)
        {
            return Insert().WriteValue(value);
        }

        public override JSONContainer WriteValue(double value)
        {
            return Insert().WriteValue(value);
        }

        public override JSONContainer WriteValue(bool value)
        {
            return Insert().WriteValue(value);
        }

        public override JSONContainer WriteNull()
        {
            return Insert().WriteNull();
        }

        /// <summary>
        /// Closes the array and returns through its parent member. An array nested in another array
        /// returns through its element, which yields the outer array.
        /// </summary>
        public override JSONContainer EndArray()
        {
            Factory.EndArray(this);
            return ParentMember.ReturnToContainer();
        }
    }
}
