/*
 * Mutable IExtraInfo that starts as a copy of another instance's term infos and connections and
 * exposes their builders for editing. Reads through the IExtraInfo interface build an immutable
 * snapshot on each access, so a snapshot already taken does not see later edits. The constructor
 * is internal; outside code gets an instance through the ToBuilder extension.
 */
using System.Collections.Immutable;

namespace TreeLanguage.Core.LambdaEnvironment
{
	public sealed class ExtraInfoBuilder : IExtraInfo
	{
		private readonly ImmutableDictionary<ILambdaTerm, LambdaTermInfo>.Builder _TermInfos;
		private readonly ImmutableDictionary<ICompositeOriginElement, IImmutableSet<ICompositeOriginElement>>.Builder _Connections;

		ImmutableDictionary<ILambdaTerm, LambdaTermInfo> IExtraInfo.TermInfos => _TermInfos.ToImmutable();
		ImmutableDictionary<ICompositeOriginElement, IImmutableSet<ICompositeOriginElement>> IExtraInfo.Connections => _Connections.ToImmutable();

		public ImmutableDictionary<ILambdaTerm, LambdaTermInfo>.Builder TermInfos => _TermInfos;
		public ImmutableDictionary<ICompositeOriginElement, IImmutableSet<ICompositeOriginElement>>.Builder Connections => _Connections;

		internal ExtraInfoBuilder(IExtraInfo copy)
		{
			_TermInfos = copy.TermInfos.ToBuilder();
			_Connections = copy.Connections.ToBuilder();
		}
	}
}
