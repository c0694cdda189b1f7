/*
 * Lets several global types share one substitution set. Each GroupMemberGlobalType reads and
 * writes the Substitutions of its GlobalTypeGroup, so an update made through any member is seen by
 * all of them. ClosedType is the fixed alternative, with no substitutions.
 */
using System;

namespace TreeLanguage.Core.TypeChecking
{
    public class GlobalTypeGroup
    {
        public Substitutions Substitutions { get; set; } = Substitutions.Empty;
    }

    public class GroupMemberGlobalType : PseudoGlobalType
    {
        public readonly GlobalTypeGroup Group;

        public override Substitutions Substitutions
        {
            get { return Group.Substitutions; }
            // Setting this through a member replaces the group's set, which affects every member
            // opened on the same group.
            protected set { Group.Substitutions = value; }
        }

        GroupMemberGlobalType(GlobalTypeGroup group)
            : base(null, AttributeSet.Empty)
        {
            Group = group;
        }

        /// <summary>
        /// The constructor is private, so members are obtained only through Open.
        /// </summary>
        public static GroupMemberGlobalType Open(GlobalTypeGroup group)
        {
            return new GroupMemberGlobalType(group);
        }

        public override MetaType GenerateInstanceFor(PseudoGlobalType target)
        {
            var targetGroup = target as GroupMemberGlobalType;
            // Within the same group, the shared TypeVariable is returned instead of the base-class
            // result.
            if (targetGroup != null && targetGroup.Group == Group)
                return TypeVariable;

            return base.GenerateInstanceFor(target);
        }
    }

    public class ClosedType : IGlobalType
    {
        public AttributeSet Attributes { get; }
        public MetaType ContainedType { get; }

        public bool IsClosed => true;
        public Substitutions Substitutions => Substitutions.Empty;
        
        public ClosedType(MetaType type, AttributeSet attributes)
        {
            ContainedType = type;
            Attributes = attributes ?? throw new ArgumentNullException("attributes");
        }

        /// <summary>
        /// The target is ignored; instances come from GlobalType.GenerateInstance.
        /// </summary>
        public MetaType GenerateInstanceFor(PseudoGlobalType target)
        {
            return GlobalType.GenerateInstance(this);
        }

        public override string ToString()
        {
            return ContainedType?.ToString() ?? base.ToString();
        }
    }
}
