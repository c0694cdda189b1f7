/*
 * Mirrors the language's coded elements as plain data classes and rebuilds them into live
 * elements. Each Serializable type holds its parts as public properties, such as strings, arrays
 * and nested serializable objects. Its Deserialize method rebuilds the nested parts first, passing
 * down the same ICodedElementGenerator, and for most types then hands the results to the matching
 * factory on that generator. Small wrappers store the library's maybe, union and named-pair values
 * as a flag plus fields and branch on that flag when read back. Do-block items form a chain
 * through Next, which is rebuilt from the last item back to the first.
 */
using System;
using System.Linq;
using System.Collections.Immutable;
using Utilities;
using TreeLanguage.Core;
using TreeLanguage.Core.TypeChecking;

namespace TreeLanguage.Serialization
{
    /// <summary>
    /// Stores a type version as a name plus an array of sizes so it can be written out as plain
    /// data.
    /// </summary>
    [Serializable]
    public class SerializableTypeVersion
    {
        public string Name { get; set; }
        public int[] Sizes { get; set; }
        public SerializableTypeVersion(string name, int[] sizes)
        {
            Name = name;
            Sizes = sizes;
        }

        /// <summary>
        /// The sizes are handed to TypeVersion in their array order through AsLinkedList.
        /// </summary>
        public TypeVersion Deserialize() => new TypeVersion(Name, Sizes.AsLinkedList());
    }

    [Serializable]
    public class SerializableConstrainedTypeVersion
    {
        public string Name { get; set; }
        /// <summary>
        /// There are three nesting levels. The outer array becomes the linked list, each middle
        /// array becomes an immutable list, and each innermost string array becomes an immutable
        /// set.
        /// </summary>
        public string[][][] Constraints { get; set; }
        public SerializableConstrainedTypeVersion(string name, string[][][] constraints)
        {
            Name = name;
            Constraints = constraints;
        }

        /// <summary>
        /// Each innermost array goes through ToImmutableHashSet, so duplicate names collapse and
        /// their order is not kept. For example, [[["a","a","b"]]] becomes a one-item list holding
        /// a one-item list whose set is {a, b}. Middle arrays keep their order as ImmutableList,
        /// and the outer array is copied with ToList before AsLinkedList.
        /// </summary>
        public ConstrainedTypeVersion Deserialize() => new ConstrainedTypeVersion(Name,
            Constraints
                .Select(list => list.Select<string[], IImmutableSet<string>>(set => set.ToImmutableHashSet()).ToImmutableList())
                .ToList()
                .AsLinkedList());
    }

    /// <summary>
    /// Flattens a named value into Name and Value so it can be stored as plain properties.
    /// </summary>
    [Serializable]
    public class SerializableNamedPair<T>
    {
        public string Name { get; set; }
        public T Value { get; set; }
        public SerializableNamedPair(string name, T value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Rebuilds the pair through NamedPair.Create with the stored name and value unchanged.
        /// </summary>
        public INamedPair<T> Deserialize() => Utilities.NamedPair.Create(Name, Value);
    }

    [Serializable]
    public class SerializableUnion<T, E>
    {
        /// <summary>
        /// Both Value and Error are always stored, but only one of them is read back, chosen by
        /// this flag.
        /// </summary>
        public bool HasValue { get; set; }
        public T Value { get; set; }
        public E Error { get; set; }
        public SerializableUnion(bool hasValue, T value, E error)
        {
            HasValue = hasValue;
            Value = value;
            Error = error;
        }

        /// <summary>
        /// When HasValue is true, the result is Unit(Value) and Error is ignored. When it is false,
        /// the result is Error(Error) and Value is ignored. So a stored (false, 5, "bad") comes
        /// back as an error holding "bad".
        /// </summary>
        public IUnion<T, E> Deserialize() => HasValue
            ? Utilities.Union.Unit<T, E>(Value)
            : Utilities.Union.Error<T, E>(Error);
    }

    [Serializable]
    public class SerializableMaybe<T>
    {
        public bool HasValue { get; set; }
        public T Value { get; set; }
        public SerializableMaybe(bool hasValue, T value)
        {
            HasValue = hasValue;
            Value = value;
        }

        /// <summary>
        /// When HasValue is false, the stored Value is dropped and Nothing is returned, so (false,
        /// 3) and (false, 0) read back alike.
        /// </summary>
        public IMaybe<T> Deserialize() => HasValue
            ? Utilities.Maybe.Just(Value)
            : Utilities.Maybe.Nothing<T>();
    }

    /// <summary>
    /// Base for top-level elements. The abstract Deserialize returns the narrower ICodedTopElement,
    /// and the explicit interface member forwards to it. Code holding only
    /// ISerializableCodedElement therefore gets the same object as code holding the concrete type.
    /// </summary>
    [Serializable]
    public abstract class SerializableTopElement : ISerializableCodedElement
    {
        public abstract ICodedTopElement Deserialize(ICodedElementGenerator generator);
        ICodedElement ISerializableCodedElement.Deserialize(ICodedElementGenerator generator) => Deserialize(generator);
    }

    /// <summary>
    /// Base for every term. It uses the same forwarding pattern as SerializableTopElement, with
    /// ILambdaTerm as the narrower return type.
    /// </summary>
    [Serializable]
    public abstract class SerializableLambdaTerm : ISerializableCodedElement
    {
        public abstract ILambdaTerm Deserialize(ICodedElementGenerator generator);
        ICodedElement ISerializableCodedElement.Deserialize(ICodedElementGenerator generator) => Deserialize(generator);
    }

    [Serializable]
    public class SerializableAssignmentElement : SerializableTopElement
    {
        public string Name { get; set; }
        public SerializableLambdaTerm Value { get; set; }
        public string GivenType { get; set; }
        public SerializableAssignmentElement(string name, SerializableLambdaTerm value, string givenType)
        {
            Name = name;
            Value = value;
            GivenType = givenType;
        }

        /// <summary>
        /// The value term is rebuilt first with the same generator. The name, the rebuilt term and
        /// the given type string then go to the top-level factory.
        /// </summary>
        public override ICodedTopElement Deserialize(ICodedElementGenerator generator) => generator.Top
            .CreateAssignment(Name, Value.Deserialize(generator), GivenType);
    }

    [Serializable]
    public class SerializableClass : SerializableTopElement
    {
        public string Name { get; set; }
        public string TypeVariable { get; set; }
        public string[] Constraints { get; set; }
        public SerializableMaybe<SerializableTypeVersion> TypeVersion { get; set; }
        public SerializableNamedPair<string>[] Members { get; set; }
        public SerializableClass(string name, string typeVariable, string[] constraints, SerializableMaybe<SerializableTypeVersion> typeVersion, SerializableNamedPair<string>[] members)
        {
            Name = name;
            TypeVariable = typeVariable;
            Constraints = constraints;
            TypeVersion = typeVersion;
            Members = members;
        }

        /// <summary>
        /// Constraints become a set, so a repeated name counts once. The stored maybe is unwrapped,
        /// and a present type version is rebuilt through Select, while an absent one stays absent.
        /// Each member is rebuilt as a named string pair and collected with ToCountable.
        /// </summary>
        public override ICodedTopElement Deserialize(ICodedElementGenerator generator) => generator.Top
            .CreateClass(Name, TypeVariable, Constraints.ToImmutableHashSet(),
            TypeVersion.Deserialize().Select(v => v.Deserialize()),
            Members
                .Select(m => m.Deserialize())
                .ToCountable());
    }

    [Serializable]
    public class SerializableType : SerializableTopElement
    {
        public string TypeName { get; set; }
        public string EquivalentType { get; set; }
        public SerializableAssignmentElement[] Assignments { get; set; }
        public SerializableType(string typeName, string equivalentType, SerializableAssignmentElement[] assignments)
        {
            TypeName = typeName;
            EquivalentType = equivalentType;
            Assignments = assignments;
        }

        /// <summary>
        /// Each assignment is rebuilt through the generator and then cast to IAssignmentElement.
        /// The cast throws InvalidCastException if CreateAssignment returns a top element that does
        /// not implement that interface.
        /// </summary>
        public override ICodedTopElement Deserialize(ICodedElementGenerator generator) => generator.Top
            .CreateType(TypeName, EquivalentType,
            Assignments
                .Select(ass => (IAssignmentElement)ass.Deserialize(generator))
                .ToCountable());
    }

    [Serializable]
    public class SerializableImplementation : SerializableTopElement
    {
        public string ClassName { get; set; }
        public SerializableConstrainedTypeVersion Constraints { get; set; }
        public SerializableAssignmentElement[] Assignments { get; set; }
        public SerializableImplementation(string className, SerializableConstrainedTypeVersion constraints, SerializableAssignmentElement[] assignments)
        {
            ClassName = className;
            Constraints = constraints;
            Assignments = assignments;
        }

        /// <summary>
        /// Assignments are handled as in SerializableType. The constraint data is rebuilt through
        /// SerializableConstrainedTypeVersion, which turns it into nested lists of sets.
        /// </summary>
        public override ICodedTopElement Deserialize(ICodedElementGenerator generator) => generator.Top
            .CreateImplement(ClassName, Constraints.Deserialize(),
            Assignments
                .Select(ass => (IAssignmentElement)ass.Deserialize(generator))
                .ToCountable());
    }

    [Serializable]
    public class SerializableParameterElement : ISerializableCodedElement
    {
        public SerializableMaybe<string> Name { get; set; }
        public EvaluationMode EvaluationMode { get; set; }
        public SerializableParameterElement(SerializableMaybe<string> name, EvaluationMode evaluationMode)
        {
            Name = name;
            EvaluationMode = evaluationMode;
        }

        /// <summary>
        /// The element is built directly with the ParameterElement constructor rather than through
        /// the generator. The name is optional, so a parameter stored without one comes back with
        /// Nothing.
        /// </summary>
        public ParameterElement Deserialize(ICodedElementGenerator generator) => new ParameterElement(Name.Deserialize(), EvaluationMode);
        ICodedElement ISerializableCodedElement.Deserialize(ICodedElementGenerator generator) => Deserialize(generator);
    }

    /// <summary>
    /// String, number, boolean and variable terms each carry one value and pass it unchanged to the
    /// matching term factory.
    /// </summary>
    [Serializable]
    public class SerializableString : SerializableLambdaTerm
    {
        public string Value { get; set; }
        public SerializableString(string value)
        {
            Value = value;
        }

        public override ILambdaTerm Deserialize(ICodedElementGenerator generator) => generator.Term.CreateString(Value);
    }

    [Serializable]
    public class SerializableNumber : SerializableLambdaTerm
    {
        public double Value { get; set; }
        public SerializableNumber(double value)
        {
            Value = value;
        }

        public override ILambdaTerm Deserialize(ICodedElementGenerator generator) => generator.Term.CreateNumber(Value);
    }

    [Serializable]
    public class SerializableBoolean : SerializableLambdaTerm
    {
        public bool Value { get; set; }
        public SerializableBoolean(bool value)
        {
            Value = value;
        }

        public override ILambdaTerm Deserialize(ICodedElementGenerator generator) => generator.Term.CreateBoolean(Value);
    }

    [Serializable]
    public class SerializableVariable : SerializableLambdaTerm
    {
        public string Name { get; set; }
        public SerializableVariable(string name)
        {
            Name = name;
        }

        public override ILambdaTerm Deserialize(ICodedElementGenerator generator) => generator.Term.CreateVariable(Name);
    }

    [Serializable]
    public class SerializableAbstraction : SerializableLambdaTerm
    {
        bool ApplyToStruct { get; set; }
        SerializableParameterElement[] Parameters { get; set; }
        public SerializableLambdaTerm Body { get; set; }
        public SerializableAbstraction(bool applyToStruct, SerializableParameterElement[] parameters, SerializableLambdaTerm body)
        {
            ApplyToStruct = applyToStruct;
            Parameters = parameters;
            Body = body;
        }

        /// <summary>
        /// Each parameter is rebuilt in array order and collected with ToCountable, and the body is
        /// rebuilt recursively. Nested abstractions are therefore built down to their leaves before
        /// the outer term is made.
        /// </summary>
        public override ILambdaTerm Deserialize(ICodedElementGenerator generator) => generator.Term
            .CreateAbstraction(ApplyToStruct,
            Parameters
                .Select(p => p.Deserialize(generator))
                .ToCountable(),
            Body.Deserialize(generator));
    }

    [Serializable]
    public class SerializableApplication : SerializableLambdaTerm
    {
        public SerializableLambdaTerm Function { get; set; }
        public SerializableLambdaTerm[] Arguments { get; set; }
        public SerializableApplication(SerializableLambdaTerm function, SerializableLambdaTerm[] arguments)
        {
            Function = function;
            Arguments = arguments;
        }

        /// <summary>
        /// The function term and each argument are rebuilt with the same generator, with the
        /// arguments kept in their stored order.
        /// </summary>
        public override ILambdaTerm Deserialize(ICodedElementGenerator generator) => generator.Term.CreateApplication(Function.Deserialize(generator),
            Arguments
                .Select(a => a.Deserialize(generator))
                .ToCountable());
    }

    [Serializable]
    public class SerializableArray : SerializableLambdaTerm
    {
        public SerializableLambdaTerm[] Items { get; set; }
        public SerializableArray(SerializableLambdaTerm[] items)
        {
            Items = items;
        }

        /// <summary>
        /// Items are rebuilt one by one in array order before the array term is created.
        /// </summary>
        public override ILambdaTerm Deserialize(ICodedElementGenerator generator) => generator.Term
            .CreateArray(Items
                .Select(i => i.Deserialize(generator))
                .ToCountable());
    }

    /// <summary>
    /// Base for one step of a do block. Items form a singly linked chain in which each holds its
    /// successor in Next, and the last holds a maybe without a value.
    /// </summary>
    [Serializable]
    public abstract class SerializableDoBlockItem : ISerializableCodedElement
    {
        /// <summary>
        /// Subclasses build their own item once they are given the successor that has already been
        /// rebuilt.
        /// </summary>
        public abstract IDoBlockItem Deserialize(ICodedElementGenerator generator, IMaybe<IDoBlockItem> next);
        public SerializableMaybe<SerializableDoBlockItem> Next { get; set; }
        public SerializableDoBlockItem(SerializableMaybe<SerializableDoBlockItem> next)
        {
            Next = next;
        }

        ICodedElement ISerializableCodedElement.Deserialize(ICodedElementGenerator generator) => Deserialize(generator);

        /// <summary>
        /// The successor is rebuilt before this item, because the factories take the finished next
        /// item as an argument. For a chain A, B, C, first C is built with Nothing, then B with the
        /// rebuilt C, then A with the rebuilt B. Recursion depth therefore grows with the length of
        /// the chain.
        /// </summary>
        public IDoBlockItem Deserialize(ICodedElementGenerator generator) => Deserialize(generator, Next.Deserialize().Select(t => t.Deserialize(generator)));
    }

    [Serializable]
    public abstract class SerializableTermDoBlockItem : SerializableDoBlockItem
    {
        /// <summary>
        /// Subclasses pick their factory here, once the bound variable and the term are both
        /// rebuilt.
        /// </summary>
        public abstract IDoBlockItem Deserialize(ICodedElementGenerator generator, IVariableTerm bind, ILambdaTerm term, IMaybe<IDoBlockItem> next);
        public SerializableVariable Bind { get; set; }
        public SerializableLambdaTerm Term { get; set; }
        public SerializableTermDoBlockItem(SerializableVariable bind, SerializableLambdaTerm term, SerializableMaybe<SerializableDoBlockItem> next) : base(next)
        {
            Bind = bind;
            Term = term;
        }

        /// <summary>
        /// Bind goes through the variable factory and is cast to IVariableTerm, and that cast
        /// throws InvalidCastException if CreateVariable returns a term of another kind. The next
        /// item is forwarded as received.
        /// </summary>
        public override IDoBlockItem Deserialize(ICodedElementGenerator generator, IMaybe<IDoBlockItem> next) => Deserialize(generator,
            (IVariableTerm)Bind.Deserialize(generator),
            Term.Deserialize(generator),
            next);
    }

    /// <summary>
    /// Marks the start of a region and carries a Data string. It has no bound term, so it derives
    /// directly from SerializableDoBlockItem.
    /// </summary>
    [Serializable]
    public class SerializableRegionStartDoBlockItem : SerializableDoBlockItem
    {
        public string Data { get; set; }
        public SerializableRegionStartDoBlockItem(string data, SerializableMaybe<SerializableDoBlockItem> next) : base(next)
        {
            Data = data;
        }

        public override IDoBlockItem Deserialize(ICodedElementGenerator generator, IMaybe<IDoBlockItem> next) => generator.Term.CreateRegionStart(Data, next);
    }

    /// <summary>
    /// Marks the end of a region and carries nothing but its link to the next item.
    /// </summary>
    [Serializable]
    public class SerializableRegionEndDoBlockItem : SerializableDoBlockItem
    {
        public SerializableRegionEndDoBlockItem(SerializableMaybe<SerializableDoBlockItem> next) : base(next)
        {
        }

        public override IDoBlockItem Deserialize(ICodedElementGenerator generator, IMaybe<IDoBlockItem> next) => generator.Term.CreateRegionEnd(next);
    }

    [Serializable]
    public class SerializableNoneDoBlockItem : SerializableTermDoBlockItem
    {
        public SerializableNoneDoBlockItem(SerializableVariable bind, SerializableLambdaTerm term, SerializableMaybe<SerializableDoBlockItem> next) : base(bind, term, next)
        {
        }

        /// <summary>
        /// Variant with no parameter, where only the bound variable, the term and the successor
        /// reach CreateNoneDoBlockItem.
        /// </summary>
        public override IDoBlockItem Deserialize(ICodedElementGenerator generator, IVariableTerm bind, ILambdaTerm term, IMaybe<IDoBlockItem> next) => generator.Term
            .CreateNoneDoBlockItem(bind, term, next);
    }

    [Serializable]
    public class SerializableSingleDoBlockItem : SerializableTermDoBlockItem
    {
        public SerializableParameterElement Parameter { get; set; }
        public SerializableSingleDoBlockItem(SerializableVariable bind, SerializableLambdaTerm term, SerializableParameterElement parameter, SerializableMaybe<SerializableDoBlockItem> next) : base(bind, term, next)
        {
            Parameter = parameter;
        }

        /// <summary>
        /// Variant with one parameter, which is rebuilt and passed between the term and the
        /// successor.
        /// </summary>
        public override IDoBlockItem Deserialize(ICodedElementGenerator generator, IVariableTerm bind, ILambdaTerm term, IMaybe<IDoBlockItem> next) => generator.Term
            .CreateSingleDoBlockItem(bind, term, Parameter.Deserialize(generator), next);
    }

    [Serializable]
    public class SerializableManyDoBlockItem : SerializableTermDoBlockItem
    {
        public SerializableParameterElement[] Parameters { get; }
        public SerializableManyDoBlockItem(SerializableVariable bind, SerializableLambdaTerm term, SerializableParameterElement[] parameters, SerializableMaybe<SerializableDoBlockItem> next) : base(bind, term, next)
        {
            Parameters = parameters;
        }

        /// <summary>
        /// Variant with a parameter list, which is rebuilt in order and collected with ToCountable
        /// before the successor is passed.
        /// </summary>
        public override IDoBlockItem Deserialize(ICodedElementGenerator generator, IVariableTerm bind, ILambdaTerm term, IMaybe<IDoBlockItem> next) => generator.Term
            .CreateManyDoBlockItem(bind, term,
            Parameters
                .Select(p => p.Deserialize(generator))
                .ToCountable(),
            next);
    }

    [Serializable]
    public class SerializableDoBlockTerm : SerializableLambdaTerm
    {
        /// <summary>
        /// The head of the chain; the remaining items are reached only through each item's Next.
        /// </summary>
        public SerializableDoBlockItem First { get; set; }
        public SerializableDoBlockTerm(SerializableDoBlockItem first)
        {
            First = first;
        }

        /// <summary>
        /// Deserializing the first item rebuilds the whole chain behind it, so the do block
        /// receives a fully linked sequence.
        /// </summary>
        public override ILambdaTerm Deserialize(ICodedElementGenerator generator) => generator.Term.CreateDoBlock(First.Deserialize(generator));
    }

    [Serializable]
    public class SerializableTypeOf : SerializableLambdaTerm
    {
        public SerializableLambdaTerm Term { get; set; }
        public SerializableTypeOf(SerializableLambdaTerm term)
        {
            Term = term;
        }

        /// <summary>
        /// Wraps one inner term, which is rebuilt first and passed to CreateTypeof.
        /// </summary>
        public override ILambdaTerm Deserialize(ICodedElementGenerator generator) => generator.Term.CreateTypeof(Term.Deserialize(generator));
    }

    [Serializable]
    public class SerializablePlaceholer : SerializableLambdaTerm
    {
        /// <summary>
        /// Carries no data, so each call produces a new placeholder from CreatePlaceholder.
        /// </summary>
        public override ILambdaTerm Deserialize(ICodedElementGenerator generator) => generator.Term.CreatePlaceholder();
    }

    /// <summary>
    /// A struct field made of a parameter, which holds an optional name and an evaluation mode, and
    /// the term assigned to it.
    /// </summary>
    [Serializable]
    public class SerializableStructMember : ISerializableCodedElement
    {
        public SerializableParameterElement Parameter { get; set; }
        public SerializableLambdaTerm Value { get; set; }
        public SerializableStructMember(SerializableParameterElement parameter, SerializableLambdaTerm value)
        {
            Parameter = parameter;
            Value = value;
        }

        ICodedElement ISerializableCodedElement.Deserialize(ICodedElementGenerator generator) => Deserialize(generator);
        /// <summary>
        /// The parameter and the value are both rebuilt before CreateStructMember is called.
        /// </summary>
        public IStructMember Deserialize(ICodedElementGenerator generator) => generator.Term
            .CreateStructMember(Parameter.Deserialize(generator), Value.Deserialize(generator));
    }

    [Serializable]
    public class SerializableStruct : SerializableLambdaTerm
    {
        public SerializableStructMember[] Members { get; set; }
        public SerializableStruct(SerializableStructMember[] members)
        {
            Members = members;
        }

        /// <summary>
        /// Members are rebuilt in their stored order and collected with ToCountable before the
        /// struct term is created.
        /// </summary>
        public override ILambdaTerm Deserialize(ICodedElementGenerator generator) => generator.Term
            .CreateStruct(Members
                .Select(m => m.Deserialize(generator))
                .ToCountable());
    }

    [Serializable]
    public class SerializableCastTerm : SerializableLambdaTerm
    {
        public CastMode Mode { get; set; }
        public SerializableLambdaTerm Term { get; set; }
        public SerializableCastTerm(CastMode mode, SerializableLambdaTerm term)
        {
            Mode = mode;
            Term = term;
        }

        /// <summary>
        /// The cast mode is passed through unchanged together with the rebuilt inner term.
        /// </summary>
        public override ILambdaTerm Deserialize(ICodedElementGenerator generator) => generator.Term
            .CreateCast(Mode, Term.Deserialize(generator));
    }
}
