/*
 * Describes a type class: its name, the type variable constrained by that name, an optional
 * default type version, and the member names that EnvironmentBuilder requires every implementation
 * to provide.
 */
using System.Collections.Immutable;
using TreeLanguage.Core.TypeChecking;
using Utilities;

namespace TreeLanguage.Core.LambdaEnvironment
{
	public class GlobalClass
	{
		public readonly string Name;
		public readonly TypeVariable TypeVariable;
		public readonly IMaybe<TypeVersion> Default;
		public readonly ICountable<string> MemberNames;

		public GlobalClass(string name, TypeVariable typeVariable, IMaybe<TypeVersion> @default, ICountable<string> memberNames)
		{
			Name = name;
			TypeVariable = typeVariable;
			MemberNames = memberNames;
			Default = @default;
		}
	}
}
