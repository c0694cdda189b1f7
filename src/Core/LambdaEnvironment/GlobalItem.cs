/*
 * Defines the named entries of the global environment. The abstract base holds the name, kind and
 * type. Each sealed subclass fixes its kind and adds a payload: a runtime thunk for built-ins, the
 * AssignmentInfo for assignments, or the owning GlobalClass for class members.
 */
using TreeLanguage.Core.TypeChecking;
using TreeLanguage.Core.Runtime;
using TreeLanguage.Utils;

namespace TreeLanguage.Core.LambdaEnvironment
{
	public abstract class GlobalItem
	{
		private readonly string _Name;
		private readonly GlobalItemKind _Kind;
		private readonly IGlobalType _Type;

		public string Name => _Name;
		public GlobalItemKind Kind => _Kind;
		public IGlobalType Type => _Type;

		public GlobalItem(string name, GlobalItemKind kind, IGlobalType type)
		{
			_Name = name;
			_Kind = kind;
			_Type = type;
		}
	}

	public sealed class BuiltInGlobalItem : GlobalItem
	{
		public readonly IStackAction<ILambdaValue> Thunk;

		public BuiltInGlobalItem(string name, IGlobalType type, IStackAction<ILambdaValue> thunk)
			: base(name, GlobalItemKind.BuiltIn, type)
		{
			Thunk = thunk;
		}
	}

	public sealed class AssignmentGlobalItem : GlobalItem
	{
		/// <summary>
		/// EnvironmentBuilder reads this back when defining the item's type, taking the
		/// assignment's value, its given type and its equivalence type from here.
		/// </summary>
		private readonly AssignmentInfo _AssignmentInfo;

		public AssignmentInfo AssignmentInfo => _AssignmentInfo;

		public AssignmentGlobalItem(string name, IGlobalType type, AssignmentInfo assignmentInfo) : base(name, GlobalItemKind.Assignment, type)
		{
			_AssignmentInfo = assignmentInfo;
		}
	}

	public sealed class ClassMemberGlobalItem : GlobalItem
	{
		private readonly GlobalClass _Class;

		public GlobalClass Class => _Class;

		public ClassMemberGlobalItem(string name, IGlobalType type, GlobalClass _class) : base(name, GlobalItemKind.ClassMember, type)
		{
			_Class = _class;
		}
	}
}
