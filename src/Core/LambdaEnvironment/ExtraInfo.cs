/*
 * Extension helpers over IExtraInfo: term info lookup, creating a builder, and walking the element
 * connection graph. GetConnected returns the element plus everything reachable through
 * Connections, followed transitively. AddConnections recurses only on elements it newly adds, so
 * cycles in the connections end. GetTermInfo throws for a missing term, while TryGetValue returns
 * a Maybe.
 */
using System.Collections.Immutable;
using TreeLanguage.Core.TypeChecking;
using Utilities;

namespace TreeLanguage.Core.LambdaEnvironment
{
	public static class ExtraInfo
	{
		/// <summary>
		/// Shared instance for callers that have no extra info.
		/// </summary>
		public static readonly IExtraInfo Empty = new EmptyExtraInfo();

		public static ExtraInfoBuilder ToBuilder(this IExtraInfo extraInfo)
		{
			return new ExtraInfoBuilder(extraInfo);
		}

		public static IMaybe<LambdaTermInfo> TryGetValue(this IExtraInfo extraInfo, ILambdaTerm term)
		{
			return extraInfo.TermInfos.TryGetValue(term);
		}

		public static CompositeTypeGroup GetTypeGroup(this IExtraInfo extraInfo, ICompositeOriginElement element)
		{
			// The group contains the element together with everything transitively connected to
			// it.
			return new CompositeTypeGroup(extraInfo.GetConnected(element));
		}

		private static void AddConnections(this IExtraInfo extraInfo, ICompositeOriginElement element, ImmutableHashSet<ICompositeOriginElement>.Builder added)
		{
			foreach (ICompositeOriginElement connection in extraInfo.GetDirectConnections(element))
			{
				if (added.Add(connection))
				{
					extraInfo.AddConnections(connection, added);
				}
			}
		}

		public static IImmutableSet<ICompositeOriginElement> GetDirectConnections(this IExtraInfo extraInfo, ICompositeOriginElement element)
		{
			IImmutableSet<ICompositeOriginElement> result;
			if (extraInfo.Connections.TryGetValue(element, out result)) return result;
			// An element with no entry is treated as having no connections rather than failing.
			return ImmutableHashSet.Create<ICompositeOriginElement>();
		}

		public static IImmutableSet<ICompositeOriginElement> GetConnected(this IExtraInfo extraInfo, ICompositeOriginElement element)
		{
			var builder = ImmutableHashSet.CreateBuilder<ICompositeOriginElement>();
			builder.Add(element);
			extraInfo.AddConnections(element, builder);
			return builder.ToImmutable();
		}

		public static LambdaTermInfo GetTermInfo(this IExtraInfo extraInfo, ILambdaTerm term)
		{
			return extraInfo.TermInfos[term];
		}
	}
}
