/*
 * Supplies an IExtraInfo with no term infos and no connections, so every lookup on it finds
 * nothing; both dictionaries are created per instance and are never added to.
 */
using System.Collections.Immutable;

namespace TreeLanguage.Core.LambdaEnvironment
{
	internal sealed class EmptyExtraInfo : IExtraInfo
	{
		public ImmutableDictionary<ILambdaTerm, LambdaTermInfo> TermInfos => _TermInfos;
		public ImmutableDictionary<ICompositeOriginElement, IImmutableSet<ICompositeOriginElement>> Connections => _Connections;

		private readonly ImmutableDictionary<ILambdaTerm, LambdaTermInfo> _TermInfos = ImmutableDictionary.Create<ILambdaTerm, LambdaTermInfo>();
		private readonly ImmutableDictionary<ICompositeOriginElement, IImmutableSet<ICompositeOriginElement>> _Connections = ImmutableDictionary.Create<ICompositeOriginElement, IImmutableSet<ICompositeOriginElement>>();

		internal EmptyExtraInfo()
		{
		}
	}
}
