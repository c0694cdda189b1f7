/*
 * Maps a language type to a universal storage schema. Lists and maybes become lists of the
 * composite's second member, and actions and dumps collapse to that member. Structs become
 * objects, value trees become tree types, and functions become strings. The named types STRING,
 * BOOL and NUM map to simple types, and any other name falls back to string. A composite with an
 * unrecognised name, or a struct that cannot be read, ends in an exception.
 */
using Utilities;
using TreeLanguage.Core.LambdaEnvironment;
using TreeLanguage.Core.TypeChecking;

namespace TreeLanguage.Core.Cache
{
	public class PlainLambdaToUniversalTypeConverter : ILambdaToUniversalTypeConverter
	{
		public static readonly PlainLambdaToUniversalTypeConverter Instance = new PlainLambdaToUniversalTypeConverter();

		public virtual UniversalType ConvertType(
			Substitutions substitutions,
			IExtraInfo extraInfo,
			MetaType type)
		{
			return type.CompositeOrNamed(
				substitutions,
				(name, composite) =>
				{
					switch (name)
					{
						case "LIST":
						case "MAYBE":
							return Maybe.Just<UniversalType>(new UniversalListType(ConvertType(
								substitutions,
								extraInfo,
								composite.Members[1])));

						case "ACTION":
						case "DUMP":
							return Maybe.Just(ConvertType(
								substitutions,
								extraInfo,
								composite.Members[1]));

						case "STRUCT":
							return StructType.FromComposite(
								substitutions,
								composite)
								.Select(
								str => str.Parameters.GetDistinctNamedTypes(extraInfo, NameFixing.Database)
								).Select(
								namedTypes =>
									new UniversalObjectType(namedTypes.SelectEager(
										nt => new UniversalObjectMember(nt.Name, ConvertType(
											substitutions,
											extraInfo,
											nt.Value)))));

						case "FUNC":
							// Functions have no data form here and are stored as strings.
							return Maybe.Just(UniversalSimpleType.String);

						case "VALUETREE":
							return Maybe.Just<UniversalType>(new UniversalTreeType(ConvertType(
								substitutions,
								extraInfo,
								composite.Members[1])));

						default:
							return Maybe.Nothing<UniversalType>();
					}
				},
				name =>
				{
					switch (name)
					{
						case "STRING":
							return Maybe.Just(UniversalSimpleType.String);

						case "BOOL":
							return Maybe.Just(UniversalSimpleType.Bool);

						case "NUM":
							return Maybe.Just(UniversalSimpleType.Number);

						default:
							// Any other named type is stored as a string rather than failing.
							return Maybe.Just(UniversalSimpleType.String);
					}
				})
				.ElseThrow(
				() => new System.Exception(
					$"Cannot create a schema for type '{type.ToString(substitutions, false, false)}'"));
		}
	}
}
