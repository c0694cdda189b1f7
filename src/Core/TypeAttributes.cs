/*
 * Defines the attribute kinds that can be attached to terms, each parsing its lambda-term
 * arguments into a typed value and able to render itself back as source. Most derive from
 * TypeAttribute<T>, whose constructor stores the name and arguments and then immediately calls the
 * abstract ExtractValue, so bad arguments throw at construction. PremadeAttribute instead defers
 * its parse through Lazy until Value or Code is first read. MenuLocation is handled as a bit set:
 * MenuAttribute ORs its arguments together and SetFlag adds or clears single bits.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Utilities;

namespace TreeLanguage.Core
{
    public abstract class TypeAttribute<T> : ITypeAttribute<T>
    {
        private readonly string _Name;

        public string Name
        {
            get { return _Name; }
        }

        private readonly ICountable<ILambdaTerm> _Arguments;

        protected abstract T ExtractValue(ICountable<ILambdaTerm> arguments);

        private readonly T _Value;

        public string Code
        {
            get { return GetCode(); }
        }

        public T Value
        {
            get { return _Value; }
        }

        object ITypeAttribute.Value
        {
            get { return _Value; }
        }

        public TypeAttribute(string name, ICountable<ILambdaTerm> arguments)
        {
            this._Name = name;
            this._Arguments = arguments;
            // ExtractValue is called from the base constructor, before any derived constructor
            // body runs, so overrides may use only the arguments and static members, as all the
            // ones here do.
            this._Value = ExtractValue(arguments);
        }

        private string GetCode()
        {
            // Rendering uses the stored arguments, not Value, so the output repeats the terms as
            // given. For example, a NameAttribute built from the variable x renders as x, not as a
            // string literal.
            return new CompiledApplicationTerm(
                InternalTermSource.Instance,
                _Name,
                _Arguments
            ).Code;
        }
    }

    public class DocumentationAttribute : TypeAttribute<string>
    {
        /// <summary>
        /// The static Name passes the attribute keyword to the base; inside these classes, Name
        /// means this static field rather than the inherited instance property.
        /// </summary>
        public static readonly string Name = "doc";

        public DocumentationAttribute(ICountable<ILambdaTerm> arguments)
            : base(Name, arguments)
        {
        }

        protected override string ExtractValue(ICountable<ILambdaTerm> arguments)
        {
            // Only the first argument is parsed; extra arguments are ignored here but still appear
            // in Code. A missing or non-string first argument throws.
            return arguments.WhenFirst()
                .IfAs<ILiteralTerm<string>>()
                .Select(v => v.Value)
                .ElseThrow(() => new Exception("Documentation attribute must be a string."));
        }
    }

    /// <summary>
    /// This attribute specifies the name of the parameter.
    /// </summary>
    public class NameAttribute : TypeAttribute<string>
    {
        public static readonly string Name = "name";

        public NameAttribute(ICountable<ILambdaTerm> arguments)
            : base(Name, arguments)
        {
        }

        /// <summary>
        /// The string is wrapped as a one-term list of a string literal, so Code renders it as a
        /// quoted literal.
        /// </summary>
        public NameAttribute(string value)
            : base(
                Name,
                new CompiledStringTerm(InternalTermSource.Instance, value).Unit())
        {
        }


        protected override string ExtractValue(ICountable<ILambdaTerm> arguments)
        {
            // Accepts either a string literal or a bare variable. For example, name("x") and
            // name(x) both give "x"; any other term throws, even though the message mentions only
            // string literals.
            return
                arguments.WhenFirst().And(
                term =>
                {
                    var stringTerm = term as ILiteralTerm<string>;

                    if (stringTerm != null)
                    {
                        return stringTerm.Value.Just();
                    }

                    var varTerm = term as IVariableTerm;

                    if (varTerm != null)
                    {
                        return varTerm.Name.Just();
                    }

                    return Maybe.Nothing<string>();
                }
                ).ElseThrow(
                () => new Exception($"The argument of the '{Name}' attribute must be a single string literal.")
                );
        }

        public override string ToString()
        {
            return Value;
        }
    }

    /// <summary>
    /// Specifies that this term is provided by default in an
    /// interactive environment.
    /// </summary>
    public class DefaultAttribute : TypeAttribute<ILambdaTerm>
    {
        public static readonly string Name = "default";

        public DefaultAttribute(ICountable<ILambdaTerm> arguments)
            : base(Name, arguments)
        { }

        protected override ILambdaTerm ExtractValue(ICountable<ILambdaTerm> arguments)
        {
            // The first term is kept as it is without checking its form; only a missing argument
            // throws.
            return 
                arguments.WhenFirst()
                .ElseThrow(
                    () => new Exception("The value of the default attribute must be a term.")
                );
        }
    }

    /// <summary>
    /// Specifies a path (in reverse order) from the definition of the specified
    /// element to the AST Root node.
    /// </summary>
    /// <remarks>
    /// The definition target is any single parameter on the type checking
    /// lambda function.
    /// </remarks>
    public class RootAttribute : TypeAttribute<ICountable<int>>
    {
        public static readonly string Name = "root";

        public RootAttribute(ICountable<ILambdaTerm> array)
            : base(Name, array)
        { }

        public RootAttribute(ICountable<int> values)
            : base(Name, MakeArguments(values))
        { }

        private static ICountable<ILambdaTerm> MakeArguments(ICountable<int> values)
        {
            // Turns each integer into a number term, so an attribute built from values renders as
            // an array of numbers.
            return
                values.SelectEager(
                    val => new CompiledNumberTerm(InternalTermSource.Instance, val)
                );
        }

        protected override ICountable<int> ExtractValue(ICountable<ILambdaTerm> arguments)
        {
            // Numbers arrive as doubles and are truncated toward zero, so 2.7 becomes 2 and -1.5
            // becomes -1. Sequence requires every element to be a numeric literal; a single
            // non-number makes the whole array throw.
            return
                arguments.SelectEager(
                    arg =>
                        arg.WhenAs<ILiteralTerm<double>>()
                        .Select(num => (int)num.Value) // Doubles must be cast
                )
                .Sequence()
                .ElseThrow(
                    () => new Exception("The root attribute must be an array of integers.")
                )
                .AsCountable();
        }
    }

    /// <summary>
    /// This attribute makes an action behave as a reader.
    /// </summary>
    public class ReaderAttribute : TypeAttribute<bool>
    {
        public static readonly string Name = "reader";

        public ReaderAttribute(ICountable<ILambdaTerm> arguments)
            : base(Name, arguments)
        { }

        protected override bool ExtractValue(ICountable<ILambdaTerm> arguments)
        {
            // The first argument must be a boolean literal; anything else, including a missing
            // argument, throws.
            return
                arguments.WhenFirst()
                .IfAs<ILiteralTerm<bool>>()
                .Select(v => v.Value)
                .ElseThrow(() => new Exception("Reader attribute must be a boolean."));
        }
    }

    /// <summary>
    /// This attribute defines a constant origin node.
    /// </summary>
    public class OriginAttribute : TypeAttribute<string>
    {
        public static readonly string Name = "origin";

        public OriginAttribute(ICountable<ILambdaTerm> arguments)
            : base(Name, arguments)
        { }

        protected override string ExtractValue(ICountable<ILambdaTerm> arguments)
        {
            // Parsed like DocumentationAttribute: only a first string literal is read.
            return
                arguments.WhenFirst()
                .IfAs<ILiteralTerm<string>>()
                .Select(v => v.Value)
                .ElseThrow(() => new Exception("Origin attribute must be a string."));
        }
    }

    public class PremadeAttribute : ITypeAttribute<string>
    {
        public static readonly string Name = "premade";

        /// <summary>
        /// Holds the parse result unevaluated, so a bad argument throws only on first access of
        /// Value or Code, not at construction.
        /// </summary>
        private readonly Lazy<string> _Value;

        object ITypeAttribute.Value
        {
            get { return _Value.Value; }
        }

        public string Value
        {
            get { return _Value.Value; }
        }

        public string Code
        {
            get { return GetCode(); }
        }

        private string GetCode()
        {
            // Unlike TypeAttribute, rendering goes through Value, which forces the lazy parse and
            // rebuilds a single string literal from the parsed result.
            return new CompiledApplicationTerm(
                        InternalTermSource.Instance,
                        Name,
                        new ILambdaTerm[] { new CompiledStringTerm(InternalTermSource.Instance, Value) }
                   ).Code;
        }

        public PremadeAttribute(Lazy<string> value)
        {
            _Value = value;
        }

        public PremadeAttribute(ICountable<ILambdaTerm> arguments)
            : this(new Lazy<string>(() => ExtractValue(arguments)))
        { }

        private static string ExtractValue(ICountable<ILambdaTerm> arguments)
        {
            return
                arguments.WhenFirst()
                .IfAs<ILiteralTerm<string>>()
                .Select(v => v.Value)
                .ElseThrow(() => new Exception("Premade attribute must be a string."));
        }
    }

    public static class MenuLocationHelpers
    {
        /// <summary>
        /// Creates a new MenuLocation value with the specified flag added or removed depending
        /// on the given value.
        /// </summary>
        public static MenuLocation SetFlag(this MenuLocation target, MenuLocation flag, bool value)
        {
            // For bit sets, subtraction is done by single bitwise ANDing with the inverse of the subtrahend
            if (!value)
                return target & (~flag);

            return target | flag;
        }
    }

    /// <summary>
    /// Specifies how an action can be inserted.
    /// </summary>
    /// <remarks>
    /// If multiple menu attributes are declared on the same action, then the
    /// action can be inserted in any of the locations that all the attributes declare.
    /// </remarks>
    public class MenuAttribute : TypeAttribute<MenuLocation>
    {
        public static readonly string Name = "menu";

        public MenuAttribute(ICountable<ILambdaTerm> array)
            : base(Name, array)
        { }

        public MenuAttribute(MenuLocation value)
            : base(Name, MakeArguments(value))
        { }

        private static ICountable<ILambdaTerm> MakeArguments(MenuLocation value)
        {
            // Only the Action and Term bits are turned into arguments, action first. Other bits
            // are dropped, and None gives an empty list.
            var output = new List<ILambdaTerm>();

            if (value.HasFlag(MenuLocation.Action))
                output.Add(new CompiledVariableTerm(InternalTermSource.Instance, "action"));
            if (value.HasFlag(MenuLocation.Term))
                output.Add(new CompiledVariableTerm(InternalTermSource.Instance, "term"));

            return output.AsCountable();
        }

        protected override MenuLocation ExtractValue(ICountable<ILambdaTerm> arguments)
        {
            // Each argument must be a variable named term or action, or the whole attribute
            // throws. The results are ORed starting from None, so menu(term, action) gives
            // Term|Action and repeated names collapse.
            return
                arguments.SelectEager(
                    arg =>
                        arg.WhenAs<IVariableTerm>().Switch(
                            var => var.Name.When(name => name == "term").Select(_ => MenuLocation.Term),
                            var => var.Name.When(name => name == "action").Select(_ => MenuLocation.Action)
                        )
                )
                .Sequence()
                .ElseThrow(() => new Exception("Invalid menu attribute values."))
                .Aggregate(MenuLocation.None, (l, r) => l | r);
        }
    }
}
