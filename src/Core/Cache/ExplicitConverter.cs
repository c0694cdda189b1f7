/*
 * Converter assembled from two one-way converters, with each of the four methods delegating
 * unchanged to one of them. Lambda-to-universal type and value conversion go to ToUniversal;
 * universal-to-lambda conversion goes to ToLambda.
 */
using TreeLanguage.Core.LambdaEnvironment;
using TreeLanguage.Core.Runtime;
using TreeLanguage.Core.TypeChecking;
using TreeLanguage.Utils;

namespace TreeLanguage.Core.Cache
{
	public class ExplicitConverter : IConverter
	{
		/// <summary>
		/// Protected so derived converters can reach both halves.
		/// </summary>
		protected readonly ILambdaToUniversalConverter ToUniversal;
		protected readonly IUniversalToLambdaConverter ToLambda;

		public ExplicitConverter(ILambdaToUniversalConverter toUniversal, IUniversalToLambdaConverter toLambda)
		{
			ToUniversal = toUniversal;
			ToLambda = toLambda;
		}

		public UniversalType ConvertType(Substitutions substitutions, IExtraInfo extraInfo, MetaType type)
		{
			return ToUniversal.ConvertType(substitutions, extraInfo, type);
		}

		public MetaType ConvertType(UniversalType type)
		{
			return ToLambda.ConvertType(type);
		}

		/// <summary>
		/// Turns the lambda value produced by the thunk into calls on the writer; the async flag
		/// and substitutions pass straight through.
		/// </summary>
		public IStackAction<LambdaVoid> ConvertValue(bool async, Substitutions substitutions, MetaType type, IStackAction<ILambdaValue> thunk, IUniversalDataWriter writer)
		{
			return ToUniversal.ConvertValue(async, substitutions, type, thunk, writer);
		}

		/// <summary>
		/// Builds a lambda value of the given type by reading from the reader.
		/// </summary>
		public IStackAction<ILambdaValue> ConvertValue(Substitutions substitutions, MetaType type, IUniversalDataReader reader)
		{
			return ToLambda.ConvertValue(substitutions, type, reader);
		}
	}
}
