/*
 * Turns source text in the tree language into compiled elements. Text is parsed by a fresh
 * CustomParser built around one Parser entry rule, and the resulting parse nodes are walked by
 * token type and passed to the generator's Top factory (assignments, typedefs, classes,
 * implements) or Term factory (terms, parameters, do-block items). Terms compile recursively
 * through CompileLambdaTerm; an invocation that contains operator terms is first reordered by an
 * ArithmeticParser. The keyword sets built by the static constructor are shared by the name
 * validators and by parameter compilation. Try* methods return failures as error monads, and the
 * others unwrap those results.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;
using TreeLanguage.Core;
using TreeLanguage.Core.TypeChecking;
using TreeLanguage.Utils;
using Utilities;
using Void = Utilities.Void;


namespace TreeLanguage.Parsing
{
    public static class LambdaCompiler
    {
        /// <summary>
        /// Words that cannot be used as names. Comparison ignores case, so "TRUE" and "Id" are
        /// rejected just like "true" and "id".
        /// </summary>
        public static readonly IImmutableSet<string> ReservedKeywords;
        /// <summary>
        /// Column names the database handles itself; every entry is also copied into
        /// ReservedKeywords.
        /// </summary>
        public static readonly IImmutableSet<string> DatabaseReservedKeywords;

        /// <summary>
        /// The database set must be built first, because its builder's contents are copied into the
        /// general keyword builder below.
        /// </summary>
        static LambdaCompiler()
        {
            // The database is built to automatically handle these. If they are used, they are usually accessing a column that is also the primary key.
            ImmutableHashSet<string>.Builder databaseReservedKeywords = ImmutableHashSet.CreateBuilder<string>(StringComparer.OrdinalIgnoreCase);
            databaseReservedKeywords.Add("id");
            databaseReservedKeywords.Add("rowid");
            DatabaseReservedKeywords = databaseReservedKeywords.ToImmutable();

            // These are keywords that cannot be used as parameter names and such.
            ImmutableHashSet<string>.Builder builder = ImmutableHashSet.CreateBuilder<string>(StringComparer.OrdinalIgnoreCase);
            // Copying here keeps the database words reserved everywhere without listing them
            // twice.
            foreach(string word in databaseReservedKeywords) builder.Add(word);
            builder.Add("true");
            builder.Add("false");
            builder.Add("function");
            builder.Add("reader");
            builder.Add("struct");
            builder.Add("extract");
            builder.Add("invoke");
            builder.Add("list");
            builder.Add("if");
            builder.Add("return");
            builder.Add("not");
            builder.Add("and");
            builder.Add("or");
            builder.Add("as");
            builder.Add("read");
            ReservedKeywords = builder.ToImmutable();
        }

        /// <summary>
        /// Each of these properties builds a new CustomParser on every access, so no parser
        /// instance is shared between calls; they differ only in which Parser rule starts the
        /// parse.
        /// </summary>
        private static CustomParser _FullParser => new CustomParser(Parser.ParseStart);
        private static CustomParser _AssignmentParser => new CustomParser(Parser.ParseAssignment);
        private static CustomParser _TermParser => new CustomParser(Parser.ParseTerm);
        private static CustomParser _ParameterParser => new CustomParser(Parser.ParseParameter);
        private static CustomParser _DoBlockItemOutputParser => new CustomParser(Parser.ParseDoBlockItemOutput);
        private static CustomParser _OutputParser => new CustomParser(Parser.ParseOutput);
        private static CustomParser _DoBlockItemParser => new CustomParser(Parser.ParseDoBlockItem);
        private static CustomParser _GlobalVariableNameParser => new CustomParser(Parser.ParseGlobalVariableName);
        private static CustomParser _StringParser => new CustomParser(Parser.ParseString);

        #region Minor Verifications

        /// <summary>
        /// The name must pass the scanner's local-name pattern and must not be a keyword in any
        /// letter case; for example "Return" fails even if the pattern accepts it.
        /// </summary>
        public static bool IsValidLocalName(string text) => Scanner.LocalNameRegex.IsMatch(text) && !ReservedKeywords.Contains(text);
        public static bool IsValidNamespace(string text, bool allowPrivate)
        {
            // Null and empty text are rejected before the regex runs, since Regex.IsMatch throws
            // on a null input.
            if(string.IsNullOrEmpty(text)) return false;
            // A leading '@' marks a private name, as in the "@Core." prefix built by
            // GetCoreFunctionName, and is accepted only when allowPrivate is set.
            if(!allowPrivate && text.StartsWith("@")) return false;
            return Scanner.NamespaceRegex.IsMatch(text) && !ReservedKeywords.Contains(text);
        }
        public static bool IsValidNamespaceMember(string text) => Scanner.NamespaceMemberRegex.IsMatch(text) && !ReservedKeywords.Contains(text);

        /// <summary>
        /// The match must cover the whole trimmed input: a pattern matching only "abc" inside
        /// "abc!" gives length 3 against 4 and yields Nothing. Equal lengths also force the match
        /// to start at index 0. Leading and trailing spaces are ignored, and a null input throws on
        /// Trim.
        /// </summary>
        public static IMaybe<string> ExactMatch(this Regex regex, string input)
        {
            string text = input.Trim();
            Match m = regex.Match(text);
            if(m.Success && m.Length == text.Length) return Maybe.Just(m.ToString());
            else return Maybe.Nothing<string>();
        }


        /// <summary>
        /// The input is trimmed and passed through ParameterElement.FixName with the Lambda,
        /// CanBeEmpty and IsGlobal flags; a null input reaches FixName as null. A null, empty or
        /// whitespace-only result becomes an ArgumentException error instead of an empty name.
        /// </summary>
        public static IErrorMonad<string> MakeCamelCase(string input)
        {
            string name = ParameterElement.FixName(input?.Trim(), NameFixing.Lambda | NameFixing.CanBeEmpty | NameFixing.IsGlobal);
            if(string.IsNullOrWhiteSpace(name)) return ErrorMonad.Error<string>(new ArgumentException("Input is empty."));
            else return ErrorMonad.Unit<string>(name);
        }

        /// <summary>
        /// After fixing, the name must exactly match the NAMESPACE_MEMBER token pattern; if it does
        /// not, the error "Invalid name." is returned instead.
        /// </summary>
        public static IErrorMonad<string> FixNamespaceMember(string input)
        {
            return MakeCamelCase(input).Bind<string, string>(name =>
            {
                return ErrorMonad.ToError<string>(ExactMatch(Scanner.Instance.Patterns[TokenType.NAMESPACE_MEMBER], name).Select2<string, Void, ArgumentException>(_ =>
                {
                    return new ArgumentException("Invalid name.");
                }));
            });
        }

        /// <summary>
        /// Fixes the raw text first and then requires that the fixed name parse as a global
        /// variable name, so both steps must succeed.
        /// </summary>
        public static IErrorMonad<string> FixCompileGlobalVariableName(string input)
        {
            return MakeCamelCase(input).Bind<string, string>(TryCompileGlobalVariableName);
        }
        #endregion

        #region For Unit Tests

        /// <summary>
        /// The result is the full text of the first top node of the parse tree, not the raw input.
        /// </summary>
        public static IErrorMonad<string> TryCompileGlobalVariableName(string input)
        {
            return _GlobalVariableNameParser.TryParse(input).Select(tree => tree.Nodes[0].FullText());
        }

        /// <summary>
        /// Parses a string literal and decodes its escapes through CompileString.
        /// </summary>
        public static IErrorMonad<ILiteralTerm<string>> TryCompileString(ICodedElementGenerator generator, string input)
        {
            return _StringParser.TryParse(input).Select(tree => CompileString(generator, tree.Nodes[0]));
        }

        /// <summary>
        /// An assignment is tried first and a term only if that fails, so text valid as both
        /// compiles as an assignment. The union's Unit side holds the assignment and its Error side
        /// holds the term; the error side does not mean failure. The first attempt's error is
        /// discarded.
        /// </summary>
        public static IErrorMonad<IUnion<IAssignmentElement, ILambdaTerm>> TryCompileAny(ICodedElementGenerator generator, string input)
        {
            return ErrorMonad.ToError<IUnion<IAssignmentElement, ILambdaTerm>>(TryCompileAssignment(generator, input).Select(Union.Unit<IAssignmentElement, ILambdaTerm>).Or(_ => TryCompileTerm(generator, input).Select(Union.Error<IAssignmentElement, ILambdaTerm>)));
        }

        public static IUnion<IAssignmentElement, ILambdaTerm> CompileAny(ICodedElementGenerator generator, string input) => TryCompileAny(generator, input).Value;

        public static IErrorMonad<IAssignmentElement> TryCompileAssignment(ICodedElementGenerator generator, string input)
        {
            // The first node is cast to ParseNodeEx, which the assignment rule is expected to
            // produce. Exceptions thrown while compiling are caught by ErrorMonad.Try and returned
            // as errors.
            return _AssignmentParser.TryParse(input).Bind(tree => ErrorMonad.Try(() => CompileAssignmentElement(generator, (ParseNodeEx)tree.Nodes[0])));
        }

        public static IErrorMonad<ILambdaTerm> TryCompileTerm(ICodedElementGenerator generator, string input)
        {
            // Nodes[0] is the TERM wrapper and its Nodes[0] is the specific term node (CAST,
            // VARIABLE and so on), which is the shape CompileLambdaTerm switches on.
            return _TermParser.TryParse(input).Bind(tree => ErrorMonad.Try(() => CompileLambdaTerm(generator, tree.Nodes[0].Nodes[0])));
        }

        public static IErrorMonad<ParameterElement> TryCompileParameter(ICodedElementGenerator generator, string input)
        {
            // Passes cute = true, so a reserved keyword used as the parameter name is reported as
            // an error.
            return _ParameterParser.TryParse(input).Bind(tree => TryCompileParameter(generator, tree.Nodes[0], true));
        }

        public static IErrorMonad<IUnion<ParameterElement, ICountable<ParameterElement>>> TryCompileOutput(ICodedElementGenerator generator, string input)
        {
            // The union is single on its Unit side and a list on its Error side, as built by
            // CompileCuteOutput.
            return _OutputParser.TryParse(input).Bind(tree => ErrorMonad.Try(() => CompileCuteOutput(generator, tree.Nodes[0])));
        }

        public static IAssignmentElement CompileAssignment(ICodedElementGenerator generator, string input) => TryCompileAssignment(generator, input).Value;

        private static IAssignmentElement CompileAssignmentElement(ICodedElementGenerator generator, ParseNodeEx assignmentNode)
        {
            // The name is read before the try so the wrapped error message can include it; a
            // failure here is not wrapped.
            string globalVariableName = assignmentNode.Child(TokenType.GLOBAL_VARIABLE_NAME).FullText();
            try
            {
                // The optional type annotation is taken as a raw slice of the source text through
                // NodeExFullText.
                string typeName = assignmentNode.Child(TokenType.GLOBAL_TYPE).IfHasValue(node => node.NodeExFullText());
                // The TERM child wraps the specific term node, so its first child is what gets
                // compiled.
                ILambdaTerm term = CompileLambdaTerm(generator, assignmentNode.Child(TokenType.TERM).Nodes[0]);
                return generator.Top.CreateAssignment(globalVariableName, term, typeName);
            }
            catch(Exception e)
            {
                // The assignment name is prefixed to the message, and the original exception is
                // kept as the inner exception.
                throw new Exception($"Error parsing assignment '{globalVariableName}'. " + e.Message, e);
            }
        }

        /// <summary>
        /// Finds the name a type definition introduces. A named type gives its own text. A
        /// composite without an arrow recurses into the type of its first QNAMED member: for
        /// example, a composite whose first member has type Foo gives "Foo". A function composite,
        /// an empty composite or any other node throws.
        /// </summary>
        private static string FindTypeName(ParseNode qTypeNode)
        {
            ParseNode typeNode = qTypeNode.Child(TokenType.NAMED_TYPE, TokenType.QCOMPOSITE);
            if(typeNode == null) throw new Exception("Left type must be a named type or a composite type.");
            switch(typeNode.Token.Type)
            {
                case TokenType.NAMED_TYPE:
                    return typeNode.Token.Text;
                case TokenType.QCOMPOSITE:
                    if(typeNode.Child(TokenType.ARROW) != null) throw new Exception("Function type cannot be used as a new type.");
                    else return FindTypeName(typeNode.Children(TokenType.QNAMED).WhenFirst().ElseThrow(() => new Exception("Need at least one member in composite to get the name for a new type.")).Child(TokenType.QTYPE));
                default: throw new Exception($"'{typeNode.Token.Text}' is not a valid type name.");
            }
        }

        /// <summary>
        /// The equivalence is reparsed on its own with ParseEquivalence so FindTypeName can read
        /// the first QTYPE of that tree. The original equivalence text is still what is passed to
        /// CreateType. Member assignments compile through CompileAssignmentElement, so each
        /// member's errors carry that member's name.
        /// </summary>
        public static ITypeElement CompileTypedefElement(ICodedElementGenerator generator, ParseNodeEx typedefNode)
        {
            try
            {
                string equivalence = typedefNode.Child(TokenType.QEQUIVALENCE).NodeExFullText();
                ParseTreeEx equivalenceEx = CustomParser.Parse(equivalence, Parser.ParseEquivalence);
                string typeName = FindTypeName(equivalenceEx.Nodes[0].Children(TokenType.QTYPE).First());
                ICountable<IAssignmentElement> members = typedefNode.Children(TokenType.ASSIGNMENT).Select(ass => CompileAssignmentElement(generator, ass)).ToCountable();
                return generator.Top.CreateType(typeName, equivalence, members);
            }
            catch { throw; }
        }


        /// <summary>
        /// Builds a class from its name, one type variable, optional constraints on that variable,
        /// an optional default root type and a list of member declarations. Any failure is rethrown
        /// with the class name prefixed.
        /// </summary>
        public static IClassElement CompileClassElement(ICodedElementGenerator generator, ParseNodeEx classNode)
        {
            string className = classNode.Child(TokenType.CLASS_NAME).Token.Text;
            try
            {
                string varName = classNode.Child(TokenType.TYPE_VAR_NAME).Token.Text;
                // Without a QCONSTRAINTS child, the constraint set is empty.
                IImmutableSet<string> constraints = classNode.Children(TokenType.QCONSTRAINTS).WhenFirst()
                    .And(qConstraints =>
                    {
                        Dictionary<string, TypeVariable> constrainedVariables = new Dictionary<string, TypeVariable>();
                        TypeCompiler.CompileQConstraints(qConstraints, constrainedVariables);
                        // Constraints may mention only the class's own type variable. For a class
                        // over 'a', a constraint on 'b' throws here.
                        if(constrainedVariables.Any(kvp => !kvp.Key.Equals(varName)))
                        {
                            throw new InvalidOperationException($"Only variable '{varName}' can be used in class constraints.");
                        }
                        // If the variable is absent from the compiled constraints, the Else branch
                        // below supplies the empty set.
                        return constrainedVariables.TryGetValue(varName).Select(typeVar =>
                        {
                            // A class may not list itself among its variable's constraints, which
                            // would make the class depend on itself.
                            if(typeVar.Constraints.Any(c => c.Equals(className))) throw new InvalidOperationException($"Class constraint cannot include itself in class '{className}'.");
                            return typeVar.Constraints;
                        });
                    }).Else(() => ImmutableHashSet.Create<string>());
                // The default root is optional; it is compiled with its own empty variable and
                // name collections, separate from the class constraints.
                IMaybe<TypeVersion> defaultRoot = classNode.Child(TokenType.QTYPE).WhenNotNull().Select(qType =>
                {
                    Dictionary<string, TypeVariable> constrainedVariables = new Dictionary<string, TypeVariable>();
                    return TypeCompiler.CompileTypeVersion(qType.Nodes[0],constrainedVariables, new HashSet<string>()).ElseThrow(() => new Exception("Invalid type version.")).ToTypeVersion();
                });
                // Declarations are kept as name and raw type-text pairs; their types are not
                // compiled here.
                ICountable<INamedPair<string>> declarations = classNode.Children(TokenType.DECLARATION).Select(declarationNode =>
                    NamedPair.Create(declarationNode.Child(TokenType.GLOBAL_VARIABLE_NAME).FullText(), declarationNode.Child(TokenType.GLOBAL_TYPE).NodeExFullText())
                    ).ToCountable();
                return generator.Top.CreateClass(className, varName, constraints, defaultRoot, declarations);
            }
            catch(Exception e)
            {
                throw new Exception($"Error parsing !class '{className}': " + e.Message, e);
            }
        }

        /// <summary>
        /// The constraints are compiled into the dictionary that is then passed to
        /// CompileTypeVersion, so type variables in the root type pick up those constraints. A root
        /// that does not compile as a type version throws, and any failure is rethrown with the
        /// class name prefixed.
        /// </summary>
        public static IImplementElement CompileImplementElement(ICodedElementGenerator generator, ParseNodeEx implementNode)
        {
            string className = implementNode.Child(TokenType.CLASS_NAME).Token.Text;
            try
            {
                Dictionary<string, TypeVariable> constrainedVariables = new Dictionary<string, TypeVariable>();
                implementNode.Children(TokenType.QCONSTRAINTS).WhenFirst().Do(qConstraintsNode =>
                {
                    TypeCompiler.CompileQConstraints(qConstraintsNode, constrainedVariables);
                });
                ConstrainedTypeVersion root = TypeCompiler.CompileTypeVersion(implementNode.Child(TokenType.QTYPE).Nodes[0], constrainedVariables, new HashSet<string>()).ElseThrow(() => new Exception("Implementation of has the wrong type format.")); ;
                ICountable<IAssignmentElement> members = implementNode.Children(TokenType.ASSIGNMENT).Select(ass => CompileAssignmentElement(generator, ass)).ToCountable();
                return generator.Top.CreateImplement(className, root, members);
            }
            catch(Exception e)
            {
                throw new Exception($"Error parsing !implement of class '{className}': " + e.Message, e);
            }
        }


        public static string CompileGlobalVariableName(string input) => TryCompileGlobalVariableName(input).Value;

        public static ILambdaTerm CompileTerm(ICodedElementGenerator generator, string input) => TryCompileTerm(generator, input).Value;


        #endregion // To Unit Tests.

        /// <summary>
        /// Only the assignment's name is read; its term is not compiled.
        /// </summary>
        private static GlobalName GetAssignmentName(string module, ParseNode assignmentNode)
        {
            return new GlobalName(NameType.Value, module, assignmentNode.Child(TokenType.GLOBAL_VARIABLE_NAME).FullText());
        }

        /// <summary>
        /// Yields the typedef's type name first and then one value name for each member assignment;
        /// for example, two members give three names. This mirrors CompileTypedefElement without
        /// compiling anything.
        /// </summary>
        private static IEnumerable<GlobalName> GetTypedefNames(string module, ParseNodeEx typedefNode)
        {
            string equivalence = typedefNode.Child(TokenType.QEQUIVALENCE).NodeExFullText();
            ParseTreeEx equivalenceEx = CustomParser.Parse(equivalence, Parser.ParseEquivalence);
            string typeName = FindTypeName(equivalenceEx.Nodes[0].Children(TokenType.QTYPE).First());
            ICountable<GlobalName> members = typedefNode.Children(TokenType.ASSIGNMENT).Select(ass => GetAssignmentName(module, ass)).ToCountable();
            return new[] { GlobalName.Type(module, typeName) }.Concat(members);
        }

        /// <summary>
        /// Yields the class name first and then one value name for each declaration.
        /// </summary>
        private static IEnumerable<GlobalName> GetClassNames(string module, ParseNodeEx classNode)
        {
            string className = classNode.Child(TokenType.CLASS_NAME).Token.Text;
            try
            {
                ICountable<GlobalName> declarations = classNode.Children(TokenType.DECLARATION).Select(declarationNode =>
                    GlobalName.Value(module, declarationNode.Child(TokenType.GLOBAL_VARIABLE_NAME).FullText())
                    ).ToCountable();
                return new[] { GlobalName.Class(module, className) }.Concat(declarations);
            }
            catch(Exception e)
            {
                throw new Exception($"Error parsing !class '{className}': " + e.Message, e);
            }
        }

        /// <summary>
        /// Only assignments, typedefs and classes contribute names; any other node, IMPLEMENT
        /// included, yields none.
        /// </summary>
        private static IEnumerable<GlobalName> GetTokenNames(string module, ParseNodeEx node)
        {
            switch(node.Token.Type)
            {
                case TokenType.ASSIGNMENT:
                    return new[] { GetAssignmentName(module, node) };
                case TokenType.TYPEDEF:
                    return GetTypedefNames(module, node);
                case TokenType.CLASS:
                    return GetClassNames(module, node);
                default:
                    return Enumerable.Empty<GlobalName>();
            }
        }

        /// <summary>
        /// Uses Parse rather than TryParse, so invalid input throws instead of returning an error.
        /// Only direct children of the root node are examined.
        /// </summary>
        public static ICountable<GlobalName> CompileNames(string module, string input)
        {
            return _FullParser.Parse(input).Nodes[0].Nodes.Cast<ParseNodeEx>().SelectMany(node => GetTokenNames(module, node)).ToCountable();
        }

        /// <summary>
        /// Empty or whitespace-only input returns an empty list without running the parser.
        /// </summary>
        private static IErrorMonad<ICountable<ICodedTopElement>> TryCompileTopElements(ICodedElementGenerator generator, string input)
        {
            if(string.IsNullOrWhiteSpace(input)) return ErrorMonad.Unit<ICountable<ICodedTopElement>>(Countable.Empty<ICodedTopElement>());
            return _FullParser.TryParse(input).Select(parseTree => ((ParseNodeEx)parseTree.Nodes[0]).Children(TokenType.ASSIGNMENT, TokenType.TYPEDEF, TokenType.CLASS, TokenType.IMPLEMENT).Select(node =>
            {
                // Switch picks the branch whose WhenTrue condition holds for the token type. Purge
                // then drops items that produced no element, which can only happen if the token
                // type matched none of the four branches.
                return Maybe.Just(node.Token.Type).Switch<TokenType, ICodedTopElement>(
                    t => Maybe.WhenTrue(t == TokenType.ASSIGNMENT).Select(() => CompileAssignmentElement(generator, node)),
                    t => Maybe.WhenTrue(t == TokenType.TYPEDEF).Select(() => CompileTypedefElement(generator, node)),
                    t => Maybe.WhenTrue(t == TokenType.CLASS).Select(() => CompileClassElement(generator, node)),
                    t => Maybe.WhenTrue(t == TokenType.IMPLEMENT).Select(() => CompileImplementElement(generator, node))
                    );
            }).Purge().ToCountable());
        }

        public static ICountable<ICodedTopElement> CompileTopElements(ICodedElementGenerator generator, string input)
        {
            // Unwraps the result; a parse failure surfaces as an exception.
            return TryCompileTopElements(generator, input).ResultOrThrow();
        }

        /// <summary>
        /// Uses the first ampersand or asterisk child of the argument: an ampersand gives Eager, an
        /// asterisk gives Memoize, and neither gives Lazy.
        /// </summary>
        private static EvaluationMode GetEvaluationMode(ParseNode argNode)
        {
            ParseNode evalNode = argNode.Nodes.FirstOrDefault(n => n.Token.Type == TokenType.AMPERSAND || n.Token.Type == TokenType.ASTERISK);
            if(evalNode == null) return EvaluationMode.Lazy;
            if(evalNode.Token.Type == TokenType.AMPERSAND) return EvaluationMode.Eager;
            return EvaluationMode.Memoize;
        }

        /// <summary>
        /// The name is optional; an argument without a LOCAL_VARIABLE_NAME child produces an
        /// unnamed parameter. Reserved names are rejected only when cute is true; the abstraction,
        /// struct and do-block paths pass false.
        /// </summary>
        public static ParameterElement CompileParameter(ICodedElementGenerator generator, ParseNode argNode, bool cute)
        {
            IMaybe<string> name = argNode.Child(TokenType.LOCAL_VARIABLE_NAME).WhenNotNull().Select(node => node.Token.Text);
            if(cute && name.HasValue && ReservedKeywords.Contains(name.Value)) throw new Exception($"Reserved keyword '{name.Value}' cannot be used as parameter name.");
            return generator.Term.CreateParameter(name, GetEvaluationMode(argNode));
        }

        public static IErrorMonad<ParameterElement> TryCompileParameter(ICodedElementGenerator generator, ParseNode argNode, bool cute)
        {
            return ErrorMonad.Try(() => CompileParameter(generator, argNode, cute));
        }

        private static IStructMember CompileStructMember(ICodedElementGenerator generator, ParseNode strMember)
        {
            // The struct member's key is compiled as a parameter without the keyword check.
            ParameterElement identifier = CompileParameter(generator, strMember.Child(TokenType.ARGUMENT), false);
            ILambdaTerm valueTerm = CompileLambdaTerm(generator, strMember.Child(TokenType.TERM).Nodes[0]);
            return generator.Term.CreateStructMember(identifier, valueTerm);
        }

        /// <summary>
        /// Takes an output node and determines if it is a single PE or, if not, an array of PEs (which could be empty).
        /// </summary>
        /// <param name="outputToken">Token of type OUTPUT.</param>
        private static IUnion<ParameterElement, ICountable<ParameterElement>> CompileCuteOutput(ICodedElementGenerator generator, ParseNode outputToken)
        {
            // An ARGUMENTS child means the list form, which can be empty. Otherwise the single
            // ARGUMENT child is compiled. Every parameter here goes through the reserved-keyword
            // check.
            return outputToken.Child(TokenType.ARGUMENTS).WhenNotNull().Select(args => Union.Error<ParameterElement, ICountable<ParameterElement>>(args.Children(TokenType.ARGUMENT).Select(a => CompileParameter(generator, a, true)).ToCountable()))
                .Else(() => Union.Unit<ParameterElement, ICountable<ParameterElement>>(CompileParameter(generator, outputToken.Child(TokenType.ARGUMENT), true)));

        }

        /// <summary>
        /// Compiles the 'cute' IDoBlockItem based on output and term.
        /// </summary>
        /// <param name="term">The term of the item.</param>
        /// <param name="outputToken">The output pattern, if any.</param>
        public static IDoBlockItem CompileCuteDoBlockItem(ICodedElementGenerator generator, ILambdaTerm term, IMaybe<ParseNode> outputToken)
        {
            // A single output gives a Single item, a list gives a Many item, and no output gives a
            // None item. Each item is created with no following item and is linked later by the
            // do-block join.
            return outputToken.Select(output =>
            {
                return CompileCuteOutput(generator, output).Leave<ParameterElement, ICountable<ParameterElement>, IDoBlockItem>(single => generator.Term.CreateSingleDoBlockItem(DoBlockTypeInfo.MakeBindFunction(generator.Term), term, single, Maybe.Nothing<IDoBlockItem>()),
                    many => generator.Term.CreateManyDoBlockItem(DoBlockTypeInfo.MakeBindFunction(generator.Term), term, many, Maybe.Nothing<IDoBlockItem>()));
            }).Else(() => generator.Term.CreateNoneDoBlockItem(DoBlockTypeInfo.MakeBindFunction(generator.Term), term, Maybe.Nothing<IDoBlockItem>()));
        }

        /// <summary>
        /// The match is case-sensitive, so only lowercase "true" and "false" become booleans;
        /// "True" compiles as a variable reference.
        /// </summary>
        public static ILambdaTerm CompileVariableOrBoolean(ICodedElementGenerator generator, ParseNode variableNode)
        {
            string name = variableNode.FullText();
            switch(name)
            {
                case "true":
                    return generator.Term.CreateBoolean(true);
                case "false":
                    return generator.Term.CreateBoolean(false);
                default:
                    return generator.Term.CreateVariable(name);
            }
        }

        public static ILiteralTerm<string> CompileString(ICodedElementGenerator generator, ParseNode stringNode)
        {
            // The TEXT token's raw content is decoded as a JSON string by Deserialize, so escape
            // sequences become their characters.
            string content = Deserialize<string>(stringNode.Child(TokenType.TEXT).Token.Text);
            return generator.Term.CreateString(content);
        }

        /// <summary>
        /// Expects the specific term node, meaning the child of a TERM node, and dispatches on its
        /// token type. Nested terms recurse through their own TERM child's first node.
        /// </summary>
        public static ILambdaTerm CompileLambdaTerm(ICodedElementGenerator generator, ParseNode specificTermNode)
        {
            switch(specificTermNode.Token.Type)
            {
                case TokenType.CAST:
                    // Any GET_SET text other than exactly "!get" gives Set mode.
                    CastMode mode = specificTermNode.Child(TokenType.GET_SET).Token.Text == "!get" ? CastMode.Get : CastMode.Set;
                    ILambdaTerm termForCast = CompileLambdaTerm(generator, specificTermNode.Child(TokenType.TERM).Nodes[0]);
                    return generator.Term.CreateCast(mode, termForCast);
                case TokenType.VARIABLE:
                    specificTermNode.Child(TokenType.DOLLAR_SIGN);
                    // The variable may be a global or a local name; either way it becomes a
                    // variable reference by its full text.
                    string varName = specificTermNode.Child(TokenType.GLOBAL_VARIABLE_NAME, TokenType.LOCAL_VARIABLE_NAME).FullText();
                    return generator.Term.CreateVariable(varName);
                case TokenType.INVOCATION:
                    return CompileInvocationTerm(generator, specificTermNode);
                case TokenType.NAMED_TERM:
                    ICountable<IStructMember> structMembers = specificTermNode.Children(TokenType.STRUCT_MEMBER).Select(strMember => CompileStructMember(generator, strMember)).ToCountable();
                    // Only the bracketed form becomes a struct; without LBRACKET the named term is
                    // rejected after its members have been compiled.
                    if(specificTermNode.Child(TokenType.LBRACKET) != null) return generator.Term.CreateStruct(structMembers);
                    else throw new NotSupportedException("Named functions are not supported.");
                case TokenType.ABSTRACTION:
                    IEnumerable<ParameterElement> paramNames = specificTermNode.Children(TokenType.ARGUMENT).Select(argNode => CompileParameter(generator, argNode, false));
                    ILambdaTerm bodyTerm = CompileLambdaTerm(generator, specificTermNode.Child(TokenType.TERM).Nodes[0]);
                    // The DOUBLE_LAMBDA flag is passed through. Parameters skip the keyword check
                    // because cute is false.
                    return generator.Term.CreateAbstraction(specificTermNode.HasChild(TokenType.DOUBLE_LAMBDA), paramNames.AsCountable(), bodyTerm);
                case TokenType.ARRAY:
                    IEnumerable<ILambdaTerm> terms = specificTermNode.Children(TokenType.TERM).Select(tn => CompileLambdaTerm(generator, tn.Nodes[0]));
                    return generator.Term.CreateArray(terms.ToCountable());
                case TokenType.DO_BLOCK:
                    return CompileDoBlock(generator, specificTermNode);
                case TokenType.NUMBER:
                    // The invariant culture makes "1.5" parse the same on every machine locale,
                    // while "1,5" fails.
                    return generator.Term.CreateNumber(double.Parse(specificTermNode.Token.Text, CultureInfo.InvariantCulture));
                case TokenType.STRING:
                    string content = Deserialize<string>(specificTermNode.Child(TokenType.TEXT).Token.Text);
                    return generator.Term.CreateString(content);
                case TokenType.BOOLEAN:
                    // The first child's token type decides the value; anything other than
                    // BOOLEAN_TRUE gives false.
                    return generator.Term.CreateBoolean(specificTermNode.Nodes[0].Token.Type == TokenType.BOOLEAN_TRUE);
                case TokenType.PLACEHOLDER:
                case TokenType.PARAM_PH:
                    return generator.Term.CreatePlaceholder();
                case TokenType.OPERATOR:
                    // Operators are consumed by the arithmetic path in CompileInvocationTerm, so
                    // reaching one here means it stood outside any invocation.
                    throw new Exception($"Unexpected symbol '{specificTermNode.Token.Text}'.");
                case TokenType.TYPEOF:
                    return generator.Term.CreateTypeof(CompileLambdaTerm(generator, specificTermNode.Child(TokenType.TERM).Nodes[0]));
                default:
                    throw new Exception("Unexpected term type.");
            }
        }

        /// <summary>
        /// Tabs, carriage returns and line feeds are removed, and the text is wrapped in quotes and
        /// read as a JSON string literal. For example, the characters a, backslash, t, b become "a"
        /// + tab + "b", while a raw line break inside the literal disappears. Text containing an
        /// unescaped quote makes the serializer throw.
        /// </summary>
        private static T Deserialize<T>(string text)
        {
            StringBuilder jsonText = new StringBuilder(text);
            jsonText.Replace("\t", "");
            jsonText.Replace("\r", "");
            jsonText.Replace("\n", "");
            jsonText.Insert(0, "\"");
            jsonText.Append("\"");
            text = jsonText.ToString();
            using(MemoryStream stream = new MemoryStream(Encoding.Unicode.GetBytes(text)))
                return (T)(new DataContractJsonSerializer(typeof(T)).ReadObject(stream));
        }

        /// <summary>
        /// Any exception from decoding is returned as an error instead of being thrown.
        /// </summary>
        public static IErrorMonad<string> TryParseStringContent(string value)
        {
            return ErrorMonad.Try(() => Deserialize<string>(value));
        }

        /// <summary>
        /// AssertDoBlockItems is called before items[0] is read. The first item is joined with the
        /// remaining items as a linked list, and the item returned by Join becomes the block's
        /// content.
        /// </summary>
        private static IDoBlockTerm CompileDoBlock(ICodedElementGenerator generator, ParseNode doBlockNode)
        {
            ICountable<IDoBlockItem> items = doBlockNode.Children(TokenType.DO_BLOCK_ITEM).Select(item => CompileDoBlockItem(generator, item)).ToCountable();
            LambdaTerm.AssertDoBlockItems(items);
            IDoBlockItem last = generator.Term.Join(items[0], Countable.Segment(items, 1).AsLinkedList());
            return generator.Term.CreateDoBlock(last);
        }

        private static IUnion<ParameterElement, ICountable<ParameterElement>> CompileDoBlockItemOutput(ICodedElementGenerator generator, ParseNode dbiOutput)
        {
            // A bracket means the list form, even when it holds no arguments. Unlike cute outputs,
            // these parameters skip the keyword check.
            if(dbiOutput.HasChild(TokenType.LBRACKET)) return Union.Error<ParameterElement, ICountable<ParameterElement>>(dbiOutput.Children(TokenType.ARGUMENT).Select(node => CompileParameter(generator, node, false)).ToCountable());
            else return Union.Unit<ParameterElement, ICountable<ParameterElement>>(CompileParameter(generator, dbiOutput.Child(TokenType.ARGUMENT), false));
        }

        /// <summary>
        /// An item takes one of three shapes: a term with an optional output pattern, a region
        /// start carrying a string name, or, by elimination, a region end. Every item is created
        /// unlinked.
        /// </summary>
        private static IDoBlockItem CompileDoBlockItem(ICodedElementGenerator generator, ParseNode item)
        {
            ILambdaTerm term;

            if(item.Child(TokenType.TERM) is ParseNode termHolder)
            {
                term = CompileLambdaTerm(generator, termHolder.Nodes[0]);
                if(item.Child(TokenType.DO_BLOCK_ITEM_OUTPUT) is ParseNode dbiOutput)
                {
                    return CompileDoBlockItemOutput(generator, dbiOutput).Leave<ParameterElement, ICountable<ParameterElement>, IDoBlockItem>(single => generator.Term.CreateSingleDoBlockItem(DoBlockTypeInfo.MakeBindFunction(generator.Term), term, single, Maybe.Nothing<IDoBlockItem>()),
                        many => generator.Term.CreateManyDoBlockItem(DoBlockTypeInfo.MakeBindFunction(generator.Term), term, many, Maybe.Nothing<IDoBlockItem>()));
                }
                else return generator.Term.CreateNoneDoBlockItem(DoBlockTypeInfo.MakeBindFunction(generator.Term), term, Maybe.Nothing<IDoBlockItem>());
            }
            else if(item.HasChild(TokenType.REGIONSTART))
            {
                ILiteralTerm<string> name = CompileString(generator, item.Child(TokenType.STRING));
                return generator.Term.CreateRegionStart(name.Value, Maybe.Nothing<IDoBlockItem>());
            }
            else return generator.Term.CreateRegionEnd(Maybe.Nothing<IDoBlockItem>());
        }

        /// <summary>
        /// The enum member's name is used directly as the function name.
        /// </summary>
        public static string GetGenericFunctionName(BinaryOperator binaryOperator)
        {
            return binaryOperator.ToString();
        }

        public static string GetCoreFunctionName(BinaryOperator binaryOperator)
        {
            // Private operators resolve under "@Core." and others under "Core."; an operator whose
            // name is X becomes "@Core.X" or "Core.X".
            return (OperatorToken.IsPrivate(binaryOperator) ? "@Core." : "Core.") + GetGenericFunctionName(binaryOperator);
        }

        /// <summary>
        /// Walks the tree produced by the ArithmeticParser. Leaves wrap TermTokens whose original
        /// parse nodes compile as ordinary terms. Each operation becomes a call to its core
        /// function with the compiled left and right sides. For "a op1 b op2 c" with op2 binding
        /// tighter, the result is op1(a, op2(b, c)).
        /// </summary>
        private static ILambdaTerm CompileArithmeticNodes(ICodedElementGenerator generator, INode root)
        {
            if(root is NumberNode num)
            {
                // The leaf's number is cast back to a TermToken to recover the parse node it was
                // built from.
                ParseNode termNode = ((TermToken)num.Number).TermNode;
                return CompileLambdaTerm(generator, termNode);
            }
            else
            {
                OperationNode op = (OperationNode)root;
                OperatorToken opToken = (OperatorToken)op.Operator;
                ILambdaTerm leftTerm = CompileArithmeticNodes(generator, op.Left);
                ILambdaTerm rightTerm = CompileArithmeticNodes(generator, op.Right);
                return generator.Term.App(GetCoreFunctionName(opToken.Operator), leftTerm, rightTerm);
            }
        }

        private static ILambdaTerm CompileInvocationTerm(ICodedElementGenerator generator, ParseNode applicationTermNode)
        {
            ICountable<ParseNode> termNodes = applicationTermNode.Children(TokenType.TERM).AsCountable();
            
            // If any TERM child starts with an OPERATOR node, the whole invocation is handed to
            // the arithmetic parser for precedence ordering. The Nodes.Any() check avoids indexing
            // an empty term.
            if(termNodes.Any(node => node.Nodes.Any() && node.Nodes[0].Token.Type== TokenType.OPERATOR))
            {
                ArithmeticParser parser = new ArithmeticParser();
                TermTokenEnumerable tokens = new TermTokenEnumerable(termNodes);
                INode withOrder = parser.Parse(tokens);
                return CompileArithmeticNodes(generator, withOrder);
            }
            else
            {
                // Otherwise the first term is the function and the rest are its arguments: "f x y"
                // becomes App(f, [x, y]).
                ILambdaTerm leftTerm = CompileLambdaTerm(generator, termNodes[0].Nodes[0]);
                IEnumerable<ILambdaTerm> rightTerms = termNodes.Skip(1).Select(tn => CompileLambdaTerm(generator, tn.Nodes[0]));
                return generator.Term.App(leftTerm, rightTerms.ToArray());
            }
        }

        /// <summary>
        /// Slices the original input between the token's start and end positions, so the returned
        /// text is exactly the source characters the node spans.
        /// </summary>
        private static string NodeExFullText(this ParseNodeEx node)
        {
            return node.Tree.Input.Substring(node.Token.StartPos, node.Token.EndPos - node.Token.StartPos);
        }
    }
}
