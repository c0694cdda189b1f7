/*
 * Used by EnvironmentBuilder.SortAssignments, which wraps every assignment with Single and
 * replaces each reference cycle with a Many group.
 */
using System.Collections.Generic;

namespace TreeLanguage.Core.LambdaEnvironment
{
	/// <summary>
	/// Either an <see cref="AssignmentInfo"/> or a <see cref="IReadOnlyCollection{T}"/> of <see cref="GroupableAssignment"/>s.
	/// </summary>
	public class GroupableAssignment
	{
		/// <summary>
		/// When IsGroup is true, Item is null; otherwise Group is null. Read only the field that
		/// matches IsGroup.
		/// </summary>
		public readonly bool IsGroup;
		public readonly AssignmentInfo Item;
		public readonly IReadOnlyCollection<GroupableAssignment> Group;

		private GroupableAssignment(bool isGroup, AssignmentInfo item, IReadOnlyCollection<GroupableAssignment> group) { IsGroup = isGroup; Item = item; Group = group; }

		public static GroupableAssignment Single(AssignmentInfo item) => new GroupableAssignment(false, item, null);
		public static GroupableAssignment Many(IReadOnlyCollection<GroupableAssignment> many) => new GroupableAssignment(true, null, many);
	}
}
