/*
 * One shared explicit converter wired to the plain lambda-to-universal and universal-to-lambda
 * instances; the private constructor keeps Instance as the only one.
 */
using TreeLanguage.Core.LambdaEnvironment;
using TreeLanguage.Core.Runtime;
using TreeLanguage.Core.TypeChecking;
using TreeLanguage.Utils;

namespace TreeLanguage.Core.Cache
{
	public class PlainConverter : ExplicitConverter
	{
		public static readonly PlainConverter Instance = new PlainConverter();
		private PlainConverter() : base(PlainLambdaToUniversalConverter.Instance, PlainUniversalToLambdaConverter.Instance)
		{
		}
	}
}
