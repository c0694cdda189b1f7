/*
 * Turns type source text into ClosedType values, and the named attribute terms attached to it into
 * AttributeSets. The public CompileGlobal overloads parse the text, compile any constraint block
 * first, and then send the type tree to CompileNew (the Q-prefixed grammar) or CompileOld (the
 * older TYPE grammar). CompileQType and CompileType walk the parse tree recursively and build
 * named types, type variables, function types, struct types and plain composites. A
 * caller-supplied dictionary shares type variables by name across one compilation, so equal names
 * resolve to the same TypeVariable and carry the constraints that were registered first.
 * CompileTypeVersion is a separate pure check that reads a Q composite as a type name applied to
 * distinct type variables.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TreeLanguage.Parsing;
using TreeLanguage.Core.TypeChecking;
using Utilities;
using System.Diagnostics;

namespace TreeLanguage.Core
{
    public static class TypeCompiler
    {
        /// <summary>
        /// Smallest element count a plain composite needs: enforced for parenthesised Q tuples and
        /// for the versions recognised by CompileTypeVersion.
        /// </summary>
        public const int MIN_COMPOSITE_COUNT = 2;

        /// <summary>
        /// Maps an attribute's function name to a constructor that receives the application's
        /// arguments; CompileAttribute indexes it directly, so an unregistered name throws
        /// KeyNotFoundException.
        /// </summary>
        static readonly Dictionary<string, Func<ICountable<ILambdaTerm>, ITypeAttribute>> AttributeCompilers;

        static TypeCompiler()
        {
            AttributeCompilers = new Dictionary<string, Func<ICountable<ILambdaTerm>, ITypeAttribute>>();
            AttributeCompilers[NameAttribute.Name] = args => new NameAttribute(args);
            AttributeCompilers[DefaultAttribute.Name] = args => new DefaultAttribute(args);
            AttributeCompilers[RootAttribute.Name] = args => new RootAttribute(args);
            AttributeCompilers[MenuAttribute.Name] = args => new MenuAttribute(args);
            AttributeCompilers[ReaderAttribute.Name] = args => new ReaderAttribute(args);
            AttributeCompilers[DocumentationAttribute.Name] = args => new DocumentationAttribute(args);
            AttributeCompilers[OriginAttribute.Name] = args => new OriginAttribute(args);
            AttributeCompilers[PremadeAttribute.Name] = args => new PremadeAttribute(args);
        }

        /// <summary>
        /// Expression-bodied, so each access builds a fresh parser and no parser state carries over
        /// between calls.
        /// </summary>
        static CustomParser _GlobalParser => new CustomParser(Parser.ParseGlobalType);
        static CustomParser _EquivalenceParser => new CustomParser(Parser.ParseEquivalence);

        public static void ClearCache()
        {
        }

        /// <summary>
        /// Parses the text as a global type and chooses the compiler from the parse shape, not from
        /// a flag: a CACHE_SYMBOL child selects the old grammar, anything else the Q grammar.
        /// </summary>
        public static ClosedType CompileGlobal(string code, CompileTypeInfo typeInfo, Dictionary<string, TypeVariable> givenVariables)
        {
            var parse = _GlobalParser.Parse(code).Nodes[0];

            if (parse.Children(TokenType.CACHE_SYMBOL).Any())
                return CompileOld(InternalTermSource.Generator, typeInfo, givenVariables, parse);

            return CompileNew(InternalTermSource.Generator, typeInfo, givenVariables, parse);
        }

        public static ClosedType CompileEquivalence(string code, CompileTypeInfo typeInfo, Dictionary<string, TypeVariable> givenVariables)
        {
            // Constraints are compiled before the two types so that variables named in them
            // already exist with their class constraints when CompileQType looks them up.
            var parse = _EquivalenceParser.Parse(code).Nodes[0];

            parse.Children(TokenType.QCONSTRAINTS).WhenFirst()
                .Do(qConstraintsNode =>
                {
                    CompileQConstraints(qConstraintsNode, givenVariables);
                });

            var types = parse.Children(TokenType.QTYPE).Select(typeNode =>
                CompileQType(typeNode, givenVariables, typeInfo)).ToCountable();

            // The result is a three-element composite: the built-in equivalence type followed by
            // the first two compiled QTYPE children, with an origin recording 2.
            var origin = new ExplicitOrigin("Equivalence", 2);
            ExtraInfoHelper.AddToExtraInfo(null, origin);
            return OpenType.Closed(new CompositeType(Countable.Units<MetaType>(
                StaticEnvironment.BuiltInType(BuiltInTypes.EQUIVALENCE),
                types[0],
                types[1]), origin));
        }

        /// <summary>
        /// Old-grammar path: constraints first, then the TYPE node, with attributes taken from a
        /// TERM child of that TYPE node, or an empty set when there is none.
        /// </summary>
        static ClosedType CompileOld(
            ICodedElementGenerator generator,
            CompileTypeInfo typeInfo,
            Dictionary<string, TypeVariable> givenVariables,
            ParseNode globalNode)
        {
            globalNode.Children(TokenType.CONSTRAINTS).WhenFirst()
                .Do(constraintsNode =>
                {
                    // This must run before CompileType; otherwise CompileType would create an
                    // unconstrained variable for the name, and CompileConstraints would then throw
                    // on the mismatch unless the constraint list were empty.
                    CompileConstraints(constraintsNode, givenVariables);
                });

            var typeNode = globalNode.Child(TokenType.TYPE);
            var type = CompileType(typeNode, givenVariables, typeInfo);
            var attributes = typeNode.Child(TokenType.TERM).WhenNotNull()
                .Select(termNode =>
                {
                    return GetAttributes(generator, termNode);
                }).Else(AttributeSet.Empty);

            return OpenType.Closed(type, attributes);
        }

        /// <summary>
        /// Q-grammar path, mirroring CompileOld, except that the attribute TERM is looked for
        /// directly under the global node rather than under the type node.
        /// </summary>
        static ClosedType CompileNew(
            ICodedElementGenerator generator,
            CompileTypeInfo typeInfo,
            Dictionary<string, TypeVariable> givenVariables,
            ParseNode globalNode)
        {
            globalNode.Children(TokenType.QCONSTRAINTS).WhenFirst()
                .Do(qConstraintsNode =>
                {
                    CompileQConstraints(qConstraintsNode, givenVariables);
                });

            var qtypeNode = globalNode.Child(TokenType.QTYPE);
            var type = CompileQType(qtypeNode, givenVariables, typeInfo);
            var attributes = globalNode.Child(TokenType.TERM).WhenNotNull()
                .Select(termNode =>
                {
                    return GetAttributes(generator, termNode);
                }).Else(AttributeSet.Empty);

            return OpenType.Closed(type, attributes);
        }

        /// <summary>
        /// Reads a type as a base name plus levels of type-variable parameters, returning Nothing
        /// for any shape that does not fit: a bare variable, a function arrow, a named member,
        /// fewer than two elements, a non-variable parameter, or a variable name already in
        /// usedVarNames.
        /// </summary>
        public static IMaybe<ConstrainedTypeVersion> CompileTypeVersion(
            ParseNode specificTypeNode,
            Dictionary<string, TypeVariable> constrainedVariables,
            HashSet<string> usedVarNames)
        {
            switch (specificTypeNode.Token.Type)
            {
                case TokenType.TYPE_VAR_NAME:
                    return Maybe.Nothing<ConstrainedTypeVersion>();
                case TokenType.QCOMPOSITE:
                    if (specificTypeNode.Child(TokenType.ARROW) != null)
                        return Maybe.Nothing<ConstrainedTypeVersion>();

                    var qtypes = specificTypeNode.Children(TokenType.QNAMED)
                        .Select(qNamed =>
                        {
                            if (qNamed.Child(TokenType.COLON) != null)
                                return Maybe.Nothing<ParseNode>();

                            return Maybe.Just(qNamed.Child(TokenType.QTYPE).Nodes[0]);
                        });

                    // Sequence fails as a whole when any member had a colon, so a single named
                    // member rejects the entire version.
                    return qtypes.Sequence()
                        .And(specificNodes =>
                        {
                            if (specificNodes.Count < MIN_COMPOSITE_COUNT)
                                return Maybe.Nothing<ConstrainedTypeVersion>();

                            // The first element is resolved recursively before this level's
                            // parameters, so inner levels claim their variable names in
                            // usedVarNames first and a later repeat at an outer level yields
                            // Nothing.
                            return CompileTypeVersion(specificNodes[0], constrainedVariables, usedVarNames)
                                .And(inner => specificNodes.Skip(1)
                                    .Select(specificNode =>
                                    {
                                        if (TokenType.TYPE_VAR_NAME != specificNode.Token.Type)
                                            return Maybe.Nothing<TypeVariable>();

                                        var name = specificNode.Token.Text;
                                        // HashSet.Add returns false for a name already seen
                                        // anywhere in this version, so each variable may appear
                                        // only once.
                                        if (!usedVarNames.Add(name))
                                            return Maybe.Nothing<TypeVariable>();

                                        TypeVariable variable;
                                        // Constraints come from the caller's dictionary when the
                                        // name is known there; otherwise a fresh TypeVariable
                                        // supplies its default constraint set.
                                        if (!constrainedVariables.TryGetValue(name, out variable))
                                            variable = new TypeVariable();

                                        return Maybe.Just(variable);
                                    })
                                    .Sequence()
                                    .Select(variables => new ConstrainedTypeVersion(
                                        inner.Name,
                                        LinkedList.Cons<IImmutableList<IImmutableSet<string>>>(
                                            variables.Select<TypeVariable, IImmutableSet<string>>(v => v.Constraints.ToImmutableHashSet()).ToImmutableList(),
                                            inner.Constraints))));
                        });

                case TokenType.NAMED_TYPE:
                    // A bare named type is the base case: its name with no parameter levels.
                    return Maybe.Just(new ConstrainedTypeVersion(specificTypeNode.Token.Text, LinkedList.Empty<IImmutableList<IImmutableSet<string>>>()));
                default:
                    return Maybe.Nothing<ConstrainedTypeVersion>();
            }
        }

        public static ClosedType CompileOldGlobal(string code, CompileTypeInfo typeInfo)
        {
            // Prepends '#' and goes through the general entry point, which picks CompileOld only
            // when the parse contains a CACHE_SYMBOL child.
            return CompileGlobal("#" + code, typeInfo);
        }

        public static ClosedType CompileOldGlobal(string code)
        {
            return CompileOldGlobal(code, CompileTypeInfo.Empty);
        }

        public static ClosedType CompileGlobal(string code, CompileTypeInfo typeInfo)
        {
            // A new dictionary per call keeps type-variable names scoped to this one string.
            return CompileGlobal(code, typeInfo, new Dictionary<string, TypeVariable>());
        }

        public static ClosedType CompileGlobal(string code)
        {
            // The premade shortcut avoids the grammar entirely when the whole trimmed text is
            // exactly the premade wrapper.
            code = code.Trim();

            const string start = "a:(premade \"";
            const string end = "\")";

            if (code.StartsWith(start) && code.EndsWith(end))
            {
                // The payload between the fixed delimiters is sliced out by length. For a
                // 16-character input whose content is two characters: Substring(12, 16 - (12 + 2))
                // = those 2 characters. Lazy defers the string-content parse until the attribute's
                // value is first read.
                var compiledCode = new Lazy<string>(() => LambdaCompiler.TryParseStringContent(code.Substring(start.Length, code.Length - (start.Length + end.Length))).Value);
                // The type itself is left as a fresh, unconstrained TypeVariable; all the
                // information sits in the PremadeAttribute.
                return new ClosedType(new TypeVariable(), new AttributeSet(new PremadeAttribute(compiledCode)));
            }

            return CompileGlobal(code, CompileTypeInfo.Empty);
        }

        static ITypeAttribute CompileAttribute(IApplicationTerm application)
        {
            // Only applications whose function is a plain variable name are accepted; that name
            // selects the constructor from AttributeCompilers.
            return application.Function.WhenAs<CompiledVariableTerm>()
                .Select(var =>
                {
                    return AttributeCompilers[var.Name](application.Arguments.AsCountable());
                }).ElseThrow(() => new Exception("The function of attributes can only be variable names."));
        }

        public static AttributeSet GetAttributes(
            ICodedElementGenerator generator,
            ParseNode node)
        {
            // The attribute term is compiled once and then matched against three shapes: a bare
            // variable becomes a lone NameAttribute, an application a single attribute keyed by
            // its runtime type, and an array a set of attributes. Any other term throws.
            return Maybe.Just(LambdaCompiler.CompileLambdaTerm(generator, node.Nodes[0]))
                .Switch(term =>
                {
                    return term.WhenAs<CompiledVariableTerm>()
                        .Select(variable => AttributeSet.Single(new NameAttribute(variable.Name)));
                },
                term =>
                {
                    return term.WhenAs<CompiledApplicationTerm>()
                        .Select(app => CompileAttribute(app))
                        .Select(attribute => AttributeSet.Single(attribute.GetType(), attribute));
                },
                term =>
                {
                    return term.WhenAs<CompiledArrayTerm>()
                        .Select(array =>
                        {
                            return new AttributeSet(
                                 array.Items.SelectEager(item =>
                                 {
                                     // Every array item must be an application; one
                                     // non-application item throws for the whole list rather than
                                     // being skipped.
                                     return item.WhenAs<CompiledApplicationTerm>()
                                        .Select(app => CompileAttribute(app))
                                        .ElseThrow(() => new Exception("Attributes in list must be all applications."));
                                 }));
                        });
                }).ElseThrow(() => new Exception("Attributes must be either a variable name, an application or a list of applications."));
        }

        /// <summary>
        /// The first pass groups class names by variable name, so repeated constraints on one
        /// variable merge into one list, and the second pass registers or checks them.
        /// </summary>
        public static void CompileQConstraints(ParseNode constraintsNode, Dictionary<string, TypeVariable> typeVariables)
        {
            var constraints = new Dictionary<string, List<string>>();
            foreach (var constraintNode in constraintsNode.Children(TokenType.QCONSTRAINT))
            {
                string className = constraintNode.Child(TokenType.CLASS_NAME).Token.Text;
                string typeClassVariable = constraintNode.Child(TokenType.TYPE_VAR_NAME).Token.Text;

                List<string> constraintList;
                if (!constraints.TryGetValue(typeClassVariable, out constraintList))
                    constraints[typeClassVariable] = constraintList = new List<string>();

                constraintList.Add(className);
            }

            foreach (var kv in constraints)
            {
                string variableName = kv.Key;
                List<string> constraintList = kv.Value;

                TypeVariable variable;
                if (typeVariables.TryGetValue(variableName, out variable))
                {
                    // An existing variable is never changed; it must already carry exactly the
                    // same set of classes (SetEquals ignores order and duplicates), so Eq a plus
                    // Ord a against an existing a with only {Eq} throws.
                    if (!variable.Constraints.SetEquals(constraintList))
                        throw new Exception("Constraints must be the same when applied to the same type variable.");
                }
                else
                    typeVariables[variableName] = new TypeVariable(constraintList);
            }
        }

        /// <summary>
        /// Same two-pass grouping and checking as CompileQConstraints, but it reads CONSTRAINT
        /// children of the old grammar.
        /// </summary>
        public static void CompileConstraints(ParseNode constraintsNode, Dictionary<string, TypeVariable> typeVariables)
        {
            var constraints = new Dictionary<string, List<string>>();
            foreach (var constraintNode in constraintsNode.Children(TokenType.CONSTRAINT))
            {
                string className = constraintNode.Child(TokenType.CLASS_NAME).Token.Text;
                string typeClassVariable = constraintNode.Child(TokenType.TYPE_VAR_NAME).Token.Text;

                List<string> constraintList;
                if (!constraints.TryGetValue(typeClassVariable, out constraintList))
                    constraints[typeClassVariable] = constraintList = new List<string>();

                constraintList.Add(className);
            }

            foreach (var kv in constraints)
            {
                string variableName = kv.Key;
                List<string> constraintList = kv.Value;

                TypeVariable variable;
                if (typeVariables.TryGetValue(variableName, out variable))
                {
                    if (!variable.Constraints.SetEquals(constraintList))
                        throw new Exception("Constraints must be the same when applied to the same type variable.");
                }
                else
                    typeVariables[variableName] = new TypeVariable(constraintList);
            }
        }

        /// <summary>
        /// Compiles each QNAMED member's type and pairs it with a NameAttribute from its first
        /// LOCAL_VARIABLE_NAME, or with an empty set when the member is unnamed, keeping member
        /// order.
        /// </summary>
        private static ICountable<(AttributeSet, MetaType)> CompileNamedMembers(
            IEnumerable<ParseNode> qNamedList,
            Dictionary<string, TypeVariable> typeVariables,
            CompileTypeInfo typeInfo)
        {
            return qNamedList.Select(qNamed =>
            {
                var type = CompileQType(qNamed.Child(TokenType.QTYPE), typeVariables, typeInfo);
                return qNamed.Children(TokenType.LOCAL_VARIABLE_NAME).WhenFirst()
                    .Select(name => (new AttributeSet(new NameAttribute(name.Token.Text)), type))
                    .Else(() => (AttributeSet.Empty, type));
            }).ToCountable();
        }

        public static MetaType CompileQType(ParseNode qTypeNode, Dictionary<string, TypeVariable> typeVariables, CompileTypeInfo typeInfo)
        {
            if (qTypeNode == null)
                throw new ArgumentNullException(nameof(qTypeNode));
            if (typeVariables == null)
                throw new ArgumentNullException(nameof(typeVariables));
            if (typeInfo == null)
                throw new ArgumentNullException(nameof(typeInfo));

            // Exactly one of the three specific kinds is expected under a QTYPE; the switch
            // default throws for anything else.
            var specificTypeNode = qTypeNode.Child(
                TokenType.NAMED_TYPE,
                TokenType.TYPE_VAR_NAME,
                TokenType.QCOMPOSITE);

            switch (specificTypeNode.Token.Type)
            {
                case TokenType.TYPE_VAR_NAME:
                    var name = specificTypeNode.Token.Text;
                    TypeVariable typeVariable;
                    // The first use of a name records a new variable in the shared dictionary, so
                    // later uses in the same compilation return that same instance.
                    if (!typeVariables.TryGetValue(name, out typeVariable))
                        typeVariable = typeVariables[name] = new TypeVariable();
                    return typeVariable;
                case TokenType.QCOMPOSITE:
                    // Three composite shapes are told apart here. Parentheses with a direct QTYPE
                    // child make a function whose QNAMED members are its arguments and the QTYPE
                    // its result. Parentheses without one make a plain composite. No parentheses
                    // make a struct.
                    return specificTypeNode.Children(TokenType.LPARENTHESES).WhenFirst()
                        .Select(_ => specificTypeNode.Children(TokenType.QTYPE).WhenFirst()
                            .Select(resultQType =>
                            {
                                var namedMembers = CompileNamedMembers(
                                    specificTypeNode.Children(TokenType.QNAMED), typeVariables, typeInfo);

                                var arguments = namedMembers.SelectLazy(tuple => tuple.Item2);
                                var argumentAttributes = namedMembers.SelectLazy(tuple => tuple.Item1);

                                // Argument names do not become part of the argument types; they
                                // travel only in the origin built from the per-argument attribute
                                // sets.
                                return CompositeType.Function(
                                    arguments,
                                    CompileQType(resultQType, typeVariables, typeInfo),
                                    ExplicitOrigin.ExplicitParameterized(argumentAttributes));
                            }).Else(() =>
                            {
                                // Names are rejected before any member is compiled, so a named
                                // tuple member fails without touching the variable dictionary.
                                if (specificTypeNode.Children(TokenType.QNAMED).Any(qNamed => qNamed.Children(TokenType.LOCAL_VARIABLE_NAME).Any()))
                                    throw new Exception("Only function arguments and struct members can be named.");

                                var types = specificTypeNode.Children(TokenType.QNAMED).Select(qNamed =>
                                    qNamed.Child(TokenType.QTYPE)).Select(qType =>
                                        CompileQType(qType, typeVariables, typeInfo)).ToCountable();

                                if (types.Count < MIN_COMPOSITE_COUNT)
                                    throw new Exception($"Composite type must have at least {MIN_COMPOSITE_COUNT} elements.");

                                // The origin records the element count minus one, so a
                                // three-element composite records 2.
                                var origin = new ExplicitOrigin("QCOMPOSITE", types.Count - 1);
                                ExtraInfoHelper.AddToExtraInfo(null, origin);
                                return new CompositeType(types, origin);
                            })).Else(() =>
                            {
                                var namedMembers = CompileNamedMembers(
                                    specificTypeNode.Children(TokenType.QNAMED), typeVariables, typeInfo);

                                var members = namedMembers.SelectLazy(tuple => tuple.Item2);
                                var memberAttributes = namedMembers.SelectLazy(tuple => tuple.Item1);

                                return CompositeType.Struct(
                                    members,
                                    ExplicitOrigin.ExplicitParameterized(memberAttributes));
                            });
                case TokenType.NAMED_TYPE:
                    return new NamedType(specificTypeNode.Token.Text);
                default: throw new Exception("No known specific type found in qTypeNode.");
            }
        }

        /// <summary>
        /// Old-grammar counterpart of CompileQType: composite elements are TYPE children that may
        /// each carry a TERM annotation, and a leading built-in FUNC element marks a function type.
        /// </summary>
        public static MetaType CompileType(
            ParseNode typeNode,
            Dictionary<string, TypeVariable> typeVariables,
            CompileTypeInfo typeInfo)
        {
            var specificTypeNode = typeNode.Child(
                TokenType.NAMED_TYPE, TokenType.TYPE_VAR_NAME, TokenType.COMPOSITE_TYPE);
            var generator = InternalTermSource.Generator;

            // Compiles one element recursively, together with its own annotation, so attributes
            // stay paired with the type they annotate.
            Func<ParseNode, Annotated<MetaType, AttributeSet>> annotatedTypeCompiler = subTypeNode =>
            {
                var annotationNode = subTypeNode.Child(TokenType.TERM);

                return new Annotated<MetaType, AttributeSet>(
                    CompileType(subTypeNode, typeVariables, typeInfo),
                    annotationNode == null ? AttributeSet.Empty : GetAttributes(generator, annotationNode));
            };

            switch (specificTypeNode.Token.Type)
            {
                case TokenType.COMPOSITE_TYPE:
                    var annotatedTypes = specificTypeNode.Children(TokenType.TYPE)
                        .Select(annotatedTypeCompiler).ToList().AsCountable();

                    // The per-element attribute sets are collected once and reused by either
                    // origin branch below.
                    var attributes = annotatedTypes
                        .SelectLazy(at => at.Attributes).ToCountable();

                    (ICompositeOriginElement Element, ICountable<AttributeSet> Attributes) origin = annotatedTypes
                        .WhenFirst()
                        .And(at => at.Attributes.GetOrNothing<OriginAttribute>())
                        .Select<OriginAttribute, (ICompositeOriginElement Element, ICountable<AttributeSet> Attributes)>(
                            attr => (typeInfo.Origins[attr.Value], attributes))
                        .Else(() =>
                        {
                            ICompositeOriginElement resultOrigin;
                            // A leading FUNC named type makes the origin carry only the argument
                            // elements' attributes: those between the first element and the last,
                            // result element.
                            if (annotatedTypes.First().Type.IsNamed(Substitutions.Empty, BuiltInTypes.FUNC))
                                resultOrigin = new ExplicitOrigin(
                                    "OLD COMPOSITE",
                                    annotatedTypes.Segment(1, annotatedTypes.Count - 2).SelectLazy(at => at.Attributes));
                            else
                                resultOrigin = new ExplicitOrigin(
                                    "COMPOSITE_TYPE",
                                    annotatedTypes.Count - 1);
                            return (resultOrigin, attributes);
                        });

                    // For [FUNC, A, B, R], Count is 4 and Segment(1, 2) yields A and B as
                    // arguments, while Last gives R as the result; FUNC itself is dropped.
                    if (annotatedTypes.First().Type.IsNamed(Substitutions.Empty, BuiltInTypes.FUNC))
                        return CompositeType.Function(
                            annotatedTypes.Segment(1, annotatedTypes.Count - 2).Select(at => at.Type),
                            annotatedTypes.Last().Type,
                            origin.Element);

                    // Only non-function composites reach this call; the FUNC branch has already
                    // returned.
                    ExtraInfoHelper.AddToExtraInfo(null, origin.Element);
                    return new CompositeType(
                        annotatedTypes.SelectLazy(at => at.Type).ToCountable(),
                        origin.Element);
                case TokenType.NAMED_TYPE:
                    return new NamedType(specificTypeNode.Token.Text);
                case TokenType.TYPE_VAR_NAME:
                    string name = specificTypeNode.Token.Text;
                    TypeVariable typeVariable;
                    // Variables are shared by name through the dictionary exactly as in
                    // CompileQType, so both grammars can fill the same map.
                    if (!typeVariables.TryGetValue(name, out typeVariable))
                        typeVariable = typeVariables[name] = new TypeVariable();
                    return typeVariable;
                default:
                    throw new Exception($"Unknown type token: {typeNode.Nodes[0].Token.Type}");
            }
        }
    }
}
