/*
 * Adds a batch of top-level elements to a mutable copy of a type environment and type-checks them
 * in stages. AddTopElements splits the elements by kind, registers built-ins, type names and
 * classes, and maps implement elements through a registering function. It then orders plain and
 * !type assignments by their references to each other, so mutually recursive assignments share one
 * type group. Each assignment's type is defined first and has its constraints resolved in a second
 * pass, then implementation members are checked against class member types and deferred cast
 * checks run. Finally every new assignment type must be closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utilities;
using TreeLanguage.Core.Graphing;
using System.Collections.Immutable;
using TreeLanguage.Core.Runtime;
using TreeLanguage.Core.TypeChecking;
using TreeLanguage.Utils;

namespace TreeLanguage.Core.LambdaEnvironment
{
	public sealed class EnvironmentBuilder : ITypeEnvironment
	{
		/// <summary>
		/// Create always passes false; only CreateUnsafe can set this.
		/// </summary>
		private readonly bool _IgnoreConstraintErrors;
		private readonly ExtraInfoBuilder _ExtraInfo;
		/// <summary>
		/// The builders are seeded from the copied environment's immutable collections, so
		/// additions made here leave that environment unchanged.
		/// </summary>
		private readonly ImmutableDictionary<string, GlobalItem>.Builder _GlobalItems;
		private readonly ImmutableDictionary<string, GlobalClass>.Builder _Classes;
		private ImmutableHashSet<string>.Builder _TypeNames;
		/// <summary>
		/// Implementations is immutable, so the local Implement function replaces this reference
		/// with the new value returned for each implement element.
		/// </summary>
		private Implementations _Implementations;

		public bool IgnoreConstraintErrors => _IgnoreConstraintErrors;
		public IExtraInfo ExtraInfo => _ExtraInfo;
		/// <summary>
		/// Each read builds a new immutable snapshot, so a value taken earlier does not show later
		/// additions.
		/// </summary>
		public ImmutableDictionary<string, GlobalItem> GlobalItems => _GlobalItems.ToImmutable();
		public ImmutableDictionary<string, GlobalClass> Classes => _Classes.ToImmutable();
		public ImmutableHashSet<string> TypeNames => _TypeNames.ToImmutable();
		public Implementations Implementations => _Implementations;

		/// <summary>
		/// The builder's indexer throws KeyNotFoundException for an unknown name.
		/// </summary>
		public GlobalItem this[string key] => _GlobalItems[key];
		public IEnumerable<string> Keys => _GlobalItems.Keys;

		private EnvironmentBuilder(ITypeEnvironment copy, bool ignoreConstraintErrors)
		{
			_ExtraInfo = TreeLanguage.Core.LambdaEnvironment.ExtraInfo.ToBuilder(copy.ExtraInfo);
			_GlobalItems = copy.GlobalItems.ToBuilder();
			_Classes = copy.Classes.ToBuilder();
			_TypeNames = copy.TypeNames.ToBuilder();
			_Implementations = copy.Implementations;
			_IgnoreConstraintErrors = ignoreConstraintErrors;
		}

		internal static EnvironmentBuilder CreateUnsafe(ITypeEnvironment copy, bool ignoreConstraintErrors) => new EnvironmentBuilder(copy, ignoreConstraintErrors);

		internal static EnvironmentBuilder Create(ITypeEnvironment copy) => new EnvironmentBuilder(copy, false);

		/// <summary>
		/// UnionWith silently skips names already present, whereas a duplicate !type name in
		/// AddTopElements throws.
		/// </summary>
		public void AddTypes(IEnumerable<string> types)
		{
			_TypeNames.UnionWith(types);
		}
		
		/// <summary>
		/// Buckets top elements by Kind. An element whose kind matches no case is not kept in any
		/// list.
		/// </summary>
		private class SplitTopElements
		{
			private readonly List<IBuiltInElement> _BuiltIns = new List<IBuiltInElement>();
			private readonly List<IAssignmentElement> _Assignments = new List<IAssignmentElement>();
			private readonly List<IClassElement> _Classes = new List<IClassElement>();
			private readonly List<ITypeElement> _Types = new List<ITypeElement>();
			private readonly List<IImplementElement> _Implements = new List<IImplementElement>();

			public SplitTopElements(IEnumerable<ITopElement> topElements)
			{
				foreach (var elem in topElements)
				{
					switch (elem.Kind)
					{
						case TopElementKind.BuiltIn:     _BuiltIns   .Add((IBuiltInElement) elem); break;
						case TopElementKind.Assignment:	 _Assignments.Add((IAssignmentElement)elem); break;
						case TopElementKind.Class:       _Classes    .Add((IClassElement) elem); break;
						case TopElementKind.Type:        _Types      .Add((ITypeElement) elem); break;
						case TopElementKind.Implement:   _Implements .Add((IImplementElement)elem); break;
					}
				}
			}

			public ICountable<IBuiltInElement> BuiltIns => _BuiltIns.AsCountable();
			public ICountable<IAssignmentElement> Assignments => _Assignments.AsCountable();
			public ICountable<IClassElement> Classes => _Classes.AsCountable();
			public ICountable<ITypeElement> Types => _Types.AsCountable();
			public ICountable<IImplementElement> Implements => _Implements.AsCountable();
		}

		/// <summary>
		/// The declared type is compiled with TypeCompiler.CompileGlobal only when the assignment
		/// has one; otherwise GivenType is Nothing.
		/// </summary>
		private static AssignmentInfo CreateAssignmentInfo(IAssignmentElement assignment, IMaybe<string> equivalenceType)
		{
			return new AssignmentInfo(
				assignment,
				assignment.GivenType.WhenNotNull().Select(gt => TypeCompiler.CompileGlobal(assignment.GivenType)),
				equivalenceType
			);
		}

		/// <summary>
		/// Names are unique across built-ins, class members and assignments, because all of them go
		/// through this check.
		/// </summary>
		private void AddGlobalItem(GlobalItem item)
		{
			if (_GlobalItems.ContainsKey(item.Name))
				throw new Exception($"Global item '{item.Name}' already exists.");
			_GlobalItems[item.Name] = item;
		}

		/// <summary>
		/// Builds a graph whose edges run from an assignment to every assignment in the same batch
		/// that it names as a global variable. Globals outside the batch add no edge. JoinCycles
		/// merges each cycle into one Many group, and Sort orders the result. For example, if f
		/// uses g and g uses f, they become one group, while h using f stays Single. Two
		/// assignments with the same name make ToDictionary throw.
		/// </summary>
		public IReadOnlyList<GroupableAssignment> SortAssignments(IEnumerable<AssignmentInfo> assignments)
		{
			var groupableMap = assignments.ToDictionary(
				ass => ass.Assignment.Name,
				ass => GroupableAssignment.Single(ass)
			);

			var groups = GroupingGraph<GroupableAssignment>.Generate(
				groupableMap.Values,
				ga => ga.Item.Assignment.Descendants().SelectMany(desc =>
					desc is IVariableTerm varTerm && varTerm.IsGlobal && groupableMap.TryGetValue(varTerm.Name, out var desc2) ?
						new[] { desc2 } :
						new GroupableAssignment[] { }
				)
			);

			return groups.JoinCycles(GroupableAssignment.Many).Sort();
		}

		public void AddTopElements(IEnumerable<ITopElement> topElements)
		{
			var splitter = new SplitTopElements(topElements);

			// Built ins
			foreach (var builtin in splitter.BuiltIns)
				AddGlobalItem(new BuiltInGlobalItem(builtin.Name, builtin.Type, builtin.Thunk));

			// Type names
			foreach (var typedef in splitter.Types)
			{
				// HashSet Add returns false for a name already defined, whether it was copied in
				// or added earlier in this batch.
				if (!_TypeNames.Add(typedef.TypeName))
					throw new InvalidOperationException($"Type '{typedef.TypeName}' is already defined.");


				// The equivalence type must compile to the built-in EQUIVALENCE composite with
				// exactly three members. Member 1 gives the type version whose name must match the
				// declared type name; any other shape throws.
				var eqTypeVersion =
					TypeCompiler
					.CompileEquivalence(typedef.EquivalenceType, CompileTypeInfo.Empty, new Dictionary<string, TypeVariable>())
					.ContainedType
					.WhenCompositeNamed(Substitutions.Empty, BuiltInTypes.EQUIVALENCE)
					.If(comp => comp.Members.Count == 3)
					.And(comp => TypeVersion.FromType(Substitutions.Empty, comp.Members[1]))
					.ElseThrow(() => new InvalidOperationException($"!type must contain an equivalence type."));

				if (!typedef.TypeName.Equals(eqTypeVersion.Name))
					throw new InvalidOperationException($"Types in !type must be the same.");
			}

			// Classes
			foreach (var classdef in splitter.Classes)
			{
				// The class type variable is constrained by the class name plus its listed
				// constraints, and it stands in for the class's own variable name when member
				// types are compiled.
				var typeVar = new TypeVariable(new[] { classdef.Name }.Concat(classdef.Constraints));
				var inlineDecs = new Dictionary<string, TypeVariable>
				{
					{ classdef.TypeVariable, typeVar }
				};

				// The GlobalClass is created before its members so that each ClassMemberGlobalItem
				// can refer to it.
				var globalClass = new GlobalClass(classdef.Name, typeVar, classdef.Default, classdef.Members.Names().Eager());

				foreach (var mem in classdef.Members)
				{
					var type = TypeCompiler.CompileGlobal(mem.Value, CompileTypeInfo.Empty, inlineDecs);
					// A member type that does not mention the class type variable is rejected.
					if (!type.ContainedType.InnerTypeVariables(Substitutions.Empty).Contains(typeVar))
						throw new Exception($"Member '{mem.Name}' of class '{classdef.Name}' doesn't use the class type variable '{classdef.TypeVariable}'.");
					var globalMem = new ClassMemberGlobalItem(mem.Name, type, globalClass);
					AddGlobalItem(globalMem);
				}

				// _Classes.Add would also throw on a duplicate key; this check gives a named
				// message.
				if (Classes.ContainsKey(classdef.Name))
					throw new Exception($"Class '{classdef.Name}' already exists.");

				_Classes.Add(classdef.Name, globalClass);
			}

			// Lock
			var classImplements = splitter.Implements.SelectLazy(Implement).ToCountable();

			IImplementElement Implement(IImplementElement imp)
			{
				var typeVersion = imp.TypeVersion;

				var assignments = imp.Assignments.ToImmutableDictionary(ass => ass.Name, ass =>
					CreateAssignmentInfo(ass, Maybe.Nothing<string>())
				);

				var implementation = new Implementation(
					typeVersion,
					assignments
				);

				// ResultOrThrow throws when the type version already implements this class.
				_Implementations = Implementations.Implement(typeVersion.ToTypeVersion(), imp.ClassName, implementation).ResultOrThrow();

				return imp;
			}


			// Collect

			var assignmentItems = splitter.Assignments
				.SelectLazy(a => CreateAssignmentInfo(a, Maybe.Nothing<string>()))
				.Concat(splitter
					.Types
					.SelectMany(typedef => typedef.Assignments.SelectLazy(a => CreateAssignmentInfo(a, Maybe.Just(typedef.EquivalenceType))))
				)
				.ToList();

			// Sort

			var sortedAssignmentItems = SortAssignments(assignmentItems);

			// Collects the new assignment items in sorted order so that the define, resolve and
			// closedness passes visit the same items.
			var asgiHolder = new List<AssignmentGlobalItem>();
			// A single assignment gets its own open type. Members of one recursive group share a
			// GlobalTypeGroup, so they are typed together.
			void ProcessAssignmentInfo(AssignmentInfo ai, GlobalTypeGroup group = null)
			{
				var typeName = ai.Assignment.Name;

				IGlobalType type;
				if (group is null)
				{
					type = OpenType.Open();
				}
				else
				{
					type = GroupMemberGlobalType.Open(group);
				}

				var asgi = new AssignmentGlobalItem(typeName, type, ai);

				AddGlobalItem(asgi);
				asgiHolder.Add(asgi);
			}

			foreach (var ai in sortedAssignmentItems)
			{
				if (ai.IsGroup)
				{
					var group = new GlobalTypeGroup();
					foreach (var subItem in ai.Group)
						ProcessAssignmentInfo(subItem.Item, group);
				}
				else
				{
					ProcessAssignmentInfo(ai.Item);
				}
			}

			// Implement

			var additionalCastChecks = new Dictionary<AssignmentGlobalItem, List<Func<Substitutions, IErrorMonad>>>();

			// Implementing must be done after all the assignment info is given.
			foreach (var assignmentItem in asgiHolder)
			{
				try
				{
					var info = assignmentItem.AssignmentInfo;

					var castInfo = info.EquivalenceType.Select(et =>
					{
						var checks = new List<Func<Substitutions, IErrorMonad>>();
						additionalCastChecks.Add(assignmentItem, checks);
						return new CastInfo(et, checks);
					});

					((PseudoGlobalType)assignmentItem.Type).DefineAndIgnoreConstraints(
						info.Assignment.Value,
						info.GivenType,
						TypeEnvironment.GetTypes(this),
						_ExtraInfo,
						castInfo
					);
				}
				catch (Exception e)
				{
					// Rethrows with the assignment name appended and keeps the original exception
					// as the inner exception.
					throw new Exception(e.Message + $" In '{assignmentItem.Name}'.", e);
				}
			}

			// Resolve constraints
			foreach (var assignmentItem in asgiHolder)
			{
				// Constraints are resolved in a second pass, only after every assignment has been
				// defined, so that resolution can see all assignment types.
				try
				{
					((PseudoGlobalType)assignmentItem.Type).ResolveConstraints(this);
				}
				catch (Exception e)
				{
					throw new Exception(e.Message + $" In '{assignmentItem.Name}'.");
				}
			}


			// Implements
			foreach (var impl in classImplements)
			{
				if (!Classes.TryGetValue(impl.ClassName, out var classDef))
					throw new InvalidOperationException($"Class '{impl.ClassName}' not found.");
				var assignments = impl.Assignments.ToDictionary(a => a.Name, a => a);
				var typ = impl.TypeVersion.GenerateType();
				// Intersecting the implementing type with the class type variable gives the
				// substitutions that specialise class member types to this implementation.
				var typeSubs = MetaType.IntersectAndResolveConstraints(Substitutions.Empty, this, typ, classDef.TypeVariable, null).ResultOrThrow();

				// Every class member must appear in the implementation; assignments that are not
				// class members are not checked here.
				foreach (var mem in classDef.MemberNames)
				{
					if (!assignments.TryGetValue(mem, out var assignment))
						throw new Exception($"Implementation '{impl.TypeVersion}' does not implement member '{mem}' of class '{impl.ClassName}'.");

					// Each member body is typed in a fresh open type, with constraints resolved at
					// once, and must come out closed.
					var givenType = OpenType.Open();
					var info = CreateAssignmentInfo(assignment, Maybe.Nothing<string>());
					givenType.DefineAndResolveConstraints(info.Assignment.Value, info.GivenType, TypeEnvironment.GetTypes(this), _ExtraInfo, Maybe.Nothing<CastInfo>(), this);

					if (!givenType.IsClosed)
						throw new Exception($"Member '{mem}' of class '{impl.ClassName}' does not have a closed type.");

					if (!_GlobalItems.TryGetValue(mem, out var globalItem))
						throw new Exception($"Member '{mem}' of class '{impl.ClassName}' does not have a global type.");

					// The expected type is the class member's global type with typeSubs applied
					// through Independize.
					var expectedType = OpenType.Closed((globalItem.Type.ContainedType.Independize(typeSubs)));

					if (!GlobalTypeComparer.Instance.Equals(expectedType, givenType))
						throw new Exception($"Expected type '{expectedType}' and given type '{givenType}' don't match in member '{mem}' of implementation '{impl.TypeVersion}' of class '{impl.ClassName}'.");
				}
			}

			// Additional casting checks
			foreach (var kvp in additionalCastChecks)
			{
				// Each deferred check receives the final substitutions of the assignment it was
				// registered for, and its result is passed to ErrorMonad.Assert.
				foreach (var action in kvp.Value)
				{
					ErrorMonad.Assert(action(kvp.Key.Type.Substitutions));
				}
			}

			// After all stages, any assignment type still open is an error.
			foreach (var assignmentItem in asgiHolder)
			{
				if (!assignmentItem.Type.IsClosed)
					throw new Exception($"Type of '{assignmentItem.Name}' is not closed.");
			}
		}

		/// <summary>
		/// Casts the params array so the call reaches the IEnumerable overload instead of itself.
		/// </summary>
		public void AddTopElements(params ITopElement[] topElements)
		{
			AddTopElements((IEnumerable<ITopElement>)topElements);
		}
	}
}
