/*
 * Turns a lambda term into something runnable against a type environment. PrepareToRun infers the
 * term's type and fixes leftover type variables to class defaults or to VOID. PrepareTerm then
 * replaces each use of a global assignment or class member with a reference to a copy specialised
 * to the type at that use, creating and preparing copies recursively; built-ins are gathered
 * instead of copied. Built-ins and copies then get consecutive slots in one value array wrapped by
 * a ValueScope, and each copy and the main term are compiled against the same name-to-slot map.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using TreeLanguage.Core.LambdaEnvironment;
using TreeLanguage.Core.Runtime;
using TreeLanguage.Core.TypeChecking;
using TreeLanguage.Utils;
using Utilities;

namespace TreeLanguage.Core
{
    public static class TypeEnvironment
    {
        public static readonly ITypeEnvironment Empty = new EmptyEnvironment();

        public static EnvironmentBuilder ToBuilder(this ITypeEnvironment environment)
        {
            return EnvironmentBuilder.Create(environment);
        }

        public static IScope<GlobalItem> ToScope(this ITypeEnvironment env)
        {
            return new ExplicitUnsafeScope<GlobalItem>(env.GlobalItems);
        }

        public static IScope<IGlobalType> GetGlobalTypes(this ITypeEnvironment env)
        {
            return new LazyScopeMap<GlobalItem, IGlobalType>(ToScope(env), item => item.Type);
        }

        public static IDoubleScope<IGlobalType, MetaType> GetTypes(this ITypeEnvironment env)
        {
            return GetGlobalTypes(env).AsDoubleScope<IGlobalType, MetaType>();
        }
        
        public static IEnumerable<AssignmentGlobalItem> GetAssignments(this ITypeEnvironment env)
        {
            // Keeps only the global items that are assignments; Purge drops the rest.
            return env.GlobalItems.Values.Select(gi => gi.WhenAs<AssignmentGlobalItem>()).Purge();
        }

        /// <summary>
        /// Finds the assignment that implements a class member for the type at one usage. The
        /// member's declared type is unified with the usage type, and the resulting substitutions
        /// decide which type version the class's type variable stands for. That version's
        /// implementation of the class must then supply the member, and any missing step throws.
        /// </summary>
        private static AssignmentInfo FindClassMemberImplementation(
            ITypeEnvironment env, 
            ExtraInfoBuilder extraInfo, 
            Substitutions substitutions,
            GlobalClass classItem,
            string memberName,
            MetaType freeVarType)
        {
            string className = classItem.Name;

            if (!env.GlobalItems.TryGetValue(memberName, out var classMember))
            {
                throw new Exception($"Dictionary doesn't contain name '{memberName}'.");
            }
            var variableType = classMember.Type.ContainedType;

            // ResultOrThrow makes a failed unification throw instead of returning a result.
            substitutions = MetaType.IntersectAndResolveConstraints(substitutions, env, variableType, freeVarType, extraInfo).ResultOrThrow();
                
            // If the class variable does not settle to a type version, ElseThrow raises the error
            // naming the type it resolved to.
            return TypeVersion.FromType(substitutions, classItem.TypeVariable)
                .Select(typeVersion =>
                {
                    if (!env.Implementations.GetImplementations(typeVersion).TryGetValue(className, out var classInfo))
                    {
                        throw new Exception($"Type version implementations doesn't contain class '{className}'.");
                    }
                    if (!classInfo.Assignments.TryGetValue(memberName, out var assignmentInfo))
                    {
                        throw new Exception($"Class implementations doesn't contain member '{memberName}'.");
                    }
                    return assignmentInfo;
                })
                .ElseThrow(() => new Exception($"Type '{classItem.TypeVariable.Val(substitutions)}' cannot be used to find implementation of class '{className}'."));
        }

        /// <summary>
        /// Returns a copy of the type with every variable replaced. A constrained variable becomes
        /// the type its classes' shared default generates, resolved again in turn, and an
        /// unconstrained one becomes the built-in VOID. With noClassDefault set, any constrained
        /// variable throws instead. For example, a variable constrained by two classes whose
        /// defaults are the same type version becomes that version's type; if the defaults differ,
        /// it throws.
        /// </summary>
        private static MetaType _ResolveTypeVariables(
            ITypeEnvironment env,
            Substitutions substitutions,
            MetaType metaType,
            bool noClassDefault)
        {
            switch (metaType.TypeKind)
            {
                case TypeKind.Variable:
                    TypeVariable typeVar = (TypeVariable)metaType;
                    if (typeVar.Constraints.Count > 0)
                    {
                        var classDefaultTypes = typeVar.Constraints.Select(cons =>
                        {
                            if (!env.Classes.TryGetValue(cons, out var classItem))
                            {
                                throw new Exception($"Class '{cons}' does not exist.");
                            }
                            return (noClassDefault ? Maybe.Nothing<TypeVersion>() : classItem.Default)
                                .ElseThrow(() => new Exception($"Class '{cons}' has no default implementation."));
                        }).ToCountable();
                        
                        // All constraints must agree on one default, so the first default stands
                        // for all of them.
                        if (!classDefaultTypes.AreEqual())
                        {
                            throw new Exception($"Default implementations for classes '{string.Join(" ", typeVar.Constraints)}' are not the same.");
                        }

                        return _ResolveTypeVariables(env, substitutions, classDefaultTypes[0].GenerateType().Val(substitutions), noClassDefault);
                    }
                    return StaticEnvironment.BuiltInType(BuiltInTypes.VOID);
                
                case TypeKind.Named:
                    return metaType;
                
                case TypeKind.Composite:
                    CompositeType comp = (CompositeType)metaType;
                    // Composite types are rebuilt member by member, keeping their origin element.
                    return new CompositeType(
                        comp.Members.Select(m => _ResolveTypeVariables(env, substitutions, m.Val(substitutions), noClassDefault)).ToCountable(),
                        comp.OriginElement);
            }

            throw new ArgumentException("Unexpected type kind.");
        }

        /// <summary>
        /// Intersects the type with its resolved copy inside parent, so the parent's substitutions
        /// bind the leftover variables to the chosen defaults.
        /// </summary>
        private static void ResolveTypeVariables(
            ITypeEnvironment env,
            ParentGlobalType parentType,
            MetaType type,
            ExtraInfoBuilder extraInfo,
            bool noClassDefault)
        {
            parentType.IntersectTypes(
                type,
                _ResolveTypeVariables(env, parentType.Substitutions, type.Val(parentType.Substitutions), noClassDefault),
                env,
                extraInfo);
        }

        /// <summary>
        /// Rewrites term so that each free variable naming a non-built-in global points at a
        /// type-specialised copy. newAssignments maps a global's name to its copies, keyed by usage
        /// type, and is shared across the recursion, so one copy serves every usage of that name at
        /// a matching type. builtIns collects built-ins, which keep their names in the term.
        /// </summary>
        private static ILambdaTerm PrepareTerm(
            ITypeEnvironment env,
            ExtraInfoBuilder extraInfo,
            ParentGlobalType parent,
            ILambdaTerm term,
            Dictionary<string, Dictionary<MetaType, MutableAssignment>> newAssignments,
            HashSet<BuiltInGlobalItem> builtIns,
            bool noClassDefault)
        {
            Dictionary<ILambdaTerm, ILambdaTerm> termReplacements = new Dictionary<ILambdaTerm, ILambdaTerm>();
            List<IPlaceholderTerm> placeholders = new List<IPlaceholderTerm>();
            var freeVars = LambdaTerm.FreeVariables(term, placeholders, true, true);
            var termGen = TermSource.Generator(term).Term;

            foreach (var (variable, usages) in freeVars)
            {
                var globalItem = env.GlobalItems[variable.Name];
                if (globalItem.Kind == GlobalItemKind.BuiltIn)
                {
                    builtIns.Add((BuiltInGlobalItem)globalItem);
                }
                else
                {
                    foreach (IVariableTerm usage in usages)
                    {
                        // Usage types are read from extraInfo, so desugared terms must have been
                        // recorded there.
                        LambdaTermInfo info = extraInfo.TryGetValue(usage).ElseThrow(() => new Exception("Desugared stuff must be included in ExtraInfo."));

                        // Leftover variables in the usage type are fixed first, so the type used
                        // as a key below reflects the chosen defaults.
                        ResolveTypeVariables(env, parent, info.Type, extraInfo, noClassDefault);

                        MetaType usageType = info.Type.Independize(parent.Substitutions);

                        var usagesForVar = newAssignments.GetOrSet(usage.Name, () => new Dictionary<MetaType, MutableAssignment>(NoVarMetaTypeComparer.Instance));

                        if (!usagesForVar.TryGetValue(usageType, out var mutable))
                        {
                            AssignmentInfo assignmentInfo;
                            // Class members take their implementation from the type at this usage;
                            // plain assignments carry their own body.
                            if (globalItem.Kind == GlobalItemKind.ClassMember)
                            {
                                var classMember = (ClassMemberGlobalItem)globalItem;
                                assignmentInfo = FindClassMemberImplementation(env, extraInfo, parent.Substitutions, classMember.Class, usage.Name, usageType);
                            }
                            else
                            {
                                assignmentInfo = ((AssignmentGlobalItem) globalItem).AssignmentInfo;
                            }
                            
                            // Copies are numbered per name from 1, so the second distinct usage
                            // type for a global named f yields f^2.
                            string copyName = usage.Name + "^" + (usagesForVar.Count + 1).ToString();
                            
                            // The body is cloned and typed again as a child of parent at the usage
                            // type, so its own usages get types specific to this copy.
                            var clonedAssignmentTerm = TermGenerator.Clone(TermSource.Generator(assignmentInfo.Assignment.Value).Term, assignmentInfo.Assignment.Value, false);
                            var assignmentParent = new ParentGlobalType.Child(parent);
                            assignmentParent.DefineInParent(
                                usageType,
                                clonedAssignmentTerm,
                                assignmentInfo.GivenType,
                                env,
                                GetTypes(env),
                                extraInfo,
                                assignmentInfo.EquivalenceType.Select(eq => new CastInfo(eq, null)));
                            
                            mutable = new MutableAssignment(copyName, assignmentInfo.Assignment.GivenType, assignmentInfo.EquivalenceType);
                            
                            // The copy is registered before its body is prepared, so a recursive
                            // use of the same global at the same type finds this entry instead of
                            // recursing without end.
                            usagesForVar.Add(usageType, mutable);
                            
                            // Prepared with the same parent, newAssignments and builtIns, so the
                            // copy's own dependencies are specialised and shared in the same way.
                            mutable.Value = PrepareTerm(env, extraInfo, parent, clonedAssignmentTerm, newAssignments, builtIns, noClassDefault);
                        }

                        // Each usage is mapped to a fresh variable term naming the copy, and all
                        // replacements are applied in one pass at the end.
                        termReplacements.Add(usage, TermGenerator.CreateVariable(termGen, mutable.Name));
                    }
                }
            }

            return TermGenerator.ReplaceTerms(termGen, term, termReplacements, extraInfo);
        }

        /// <summary>
        /// Prepares the term and its dependencies to run. Returns the main stack action, the term's
        /// closed type, the extra info gathered along the way, and the names of the globals that
        /// were copied. noClassDefault makes any constrained leftover type variable an error
        /// instead of taking the class default.
        /// </summary>
        public static RunInfo PrepareToRun(this ITypeEnvironment env, ILambdaTerm term, bool noClassDefault = false)
        {            
            // Type information recorded during preparation is collected in this builder, which is
            // handed back in RunInfo.
            ExtraInfoBuilder extraInfo = env.ExtraInfo.ToBuilder();
            
            Dictionary<string, Dictionary<MetaType, MutableAssignment>> newAssignments = 
                new Dictionary<string, Dictionary<MetaType, MutableAssignment>>();
            HashSet<BuiltInGlobalItem> builtIns = new HashSet<BuiltInGlobalItem>();

            ParentGlobalType parent = new ParentGlobalType();

            // Infers the term's type with no given type and no cast; this must happen before its
            // leftover type variables can be resolved.
            parent.DefineAndResolveConstraints(
                term,
                Maybe.Nothing<ClosedType>(),
                env.GetTypes(),
                extraInfo,
                Maybe.Nothing<CastInfo>(),
                env);

            ResolveTypeVariables(env, parent, parent.ContainedType, extraInfo, noClassDefault);

            ILambdaTerm newTerm = PrepareTerm(env, extraInfo, parent, term, newAssignments, builtIns, noClassDefault);

            // Slots are numbered with built-ins first, then copies, in enumeration order. For
            // example, two built-ins take 0 and 1, and a single copy f^1 takes 2.
            Dictionary<string, int> indices = new Dictionary<string, int>();

            foreach (var builtIn in builtIns)
            {
                indices[builtIn.Name] = indices.Count;
            }

            foreach (var mutable in newAssignments.Values.SelectMany(instances => instances.Values))
            {
                indices[mutable.Name] = indices.Count;
            }

            // Every slot is filled below: built-ins with their thunks and copies with stack
            // actions built over scope.
            IStackAction<ILambdaValue>[] values = new IStackAction<ILambdaValue>[indices.Count];
            ValueScope scope = new ValueScope(values);

            foreach (var builtIn in builtIns)
            {
                values[indices[builtIn.Name]] = builtIn.Thunk;
            }
            
            foreach (var (dependencyName, instances) in newAssignments)
            {
                foreach (var mutable in instances.Values)
                {
                    try
                    {
                        // Each copy is compiled against the full name-to-slot map, so it can refer
                        // to built-ins and to other copies, itself included.
                        RunnableTerm runnable = RunnableTerm.CreateGlobal(mutable.Value, indices);
                        values[indices[mutable.Name]] = StackMonad.Replace<ILambdaValue>(
                            () => runnable.MakeStackAction(scope, extraInfo),
                            new TermLambdaSource(mutable.Value, "assignment", scope));
                    }
                    catch (HasPlaceholderException)
                    {
                        // A placeholder in a copy's body stops the run, and the message names the
                        // global the copy came from.
                        throw new HasPlaceholderException($"Cannot run this because dependency '{dependencyName}' contains a placeholder.");
                    }
                }
            }
            
            try
            {
                // The main term is compiled against the same slot map and scope as the copies.
                RunnableTerm runnableResult = RunnableTerm.CreateGlobal(newTerm, indices);
                return new RunInfo(
                    StackMonad.Replace<ILambdaValue>(
                        () => runnableResult.MakeStackAction(scope, extraInfo),
                        new TermLambdaSource(newTerm, "main", scope)),
                    new ClosedType(GlobalType.Independize(parent), parent.Attributes),
                    extraInfo,
                    newAssignments.Select(a => a.Key).ToImmutableHashSet());
            }
            catch (HasPlaceholderException)
            {
                throw new HasPlaceholderException("Cannot run this because it contains a placeholder.");
            }
        }
    }
}
