/*
 * Groups a stack action producing a lambda value with its closed type, its extra info and a set of
 * assignment names, all set once in the constructor and kept in readonly fields.
 */
using System;
using System.Collections.Immutable;
using TreeLanguage.Core.LambdaEnvironment;
using TreeLanguage.Core.TypeChecking;
using TreeLanguage.Utils;
using TreeLanguage.Core.Runtime;

namespace TreeLanguage.Core
{
	public class RunInfo
	{
		public readonly IStackAction<ILambdaValue> Thunk;

		public readonly ClosedType Type;

		public readonly IExtraInfo ExtraInfo;

		public readonly IImmutableSet<string> Assignments;

		public RunInfo(IStackAction<ILambdaValue> thunk, ClosedType type, IExtraInfo extraInfo, IImmutableSet<string> assignments)
		{
			this.Thunk = thunk;

			this.Type = type;

			this.ExtraInfo = extraInfo;

			this.Assignments = assignments;
		}
	}
}
