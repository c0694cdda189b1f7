/*
 * Turns stored universal data back into the language. The type converter maps universal types to
 * language types, and the value converter walks a language type alongside a data reader, building
 * lambda values as stack actions. The extension helper first derives the language type from the
 * reader's own type. Unsupported types produce a failing stack action instead of an exception.
 */
using System;
using System.Linq;
using TreeLanguage.Core.Runtime;
using TreeLanguage.Core.TypeChecking;
using TreeLanguage.Utils;
using Utilities;

namespace TreeLanguage.Core.Cache
{
	public class PlainUniversalToLambdaTypeConverter : IUniversalToLambdaTypeConverter
	{
		public virtual MetaType ConvertType(UniversalType type)
		{
			return type.Switch<MetaType>(
				simple => simple.Switch(
					() => StaticEnvironment.BuiltInType(BuiltInTypes.STRING),
					() => StaticEnvironment.BuiltInType(BuiltInTypes.NUM),
					() => StaticEnvironment.BuiltInType(BuiltInTypes.BOOL)),
				list =>
				{
					// Origin label attached to arrays built by this converter.
					var origin = ExplicitOrigin.Array($"PlainUniversalToLambdaTypeConverter Array");
					return CompositeType.Array(ConvertType(list.ItemType), origin);
				},
				obj => CompositeType.Struct(
					obj.Members.SelectEager(
						member => ConvertType(member.Type)),
					ExplicitOrigin.ExplicitParameterized(
						ParameterizedElement.MakeNames(
							obj.Members.Select(
							member => Maybe.Just(member.Name))))),
				tree =>
				{
					var origin = ExplicitOrigin.Tree($"PlainUniversalToLambdaTypeConverter Tree");
					return CompositeType.Tree(ConvertType(tree.ItemType), origin);
				});
		}
	}

	public static class UniversalToLambdaConverterHelpers
	{
		public static IStackAction<ILambdaValue> ConvertValue(this IUniversalToLambdaConverter converter, IUniversalDataReader reader)
		{
			// Because the type comes from the reader itself, no substitutions are needed.
			return converter.ConvertValue(Substitutions.Empty, converter.ConvertType(reader.Type), reader);
		}
	}

	public class PlainUniversalToLambdaConverter
		: PlainUniversalToLambdaTypeConverter, IUniversalToLambdaConverter
	{
		public static readonly PlainUniversalToLambdaConverter Instance = new PlainUniversalToLambdaConverter();

		private IStackAction<IListValue<ILambdaValue>> ConvertList(
			Substitutions substitutions,
			MetaType itemType,
			ILinkedList<IUniversalDataReader> readers)
		{
			// The tail is handed to the cons cell as a stack action, not as an evaluated list; an
			// empty reader list gives the empty list value.
			return readers.Read(
				(head, tail) =>
					StackMonad.Continue(
						ConvertValue(substitutions, itemType, head),
						headValue =>
							StackMonad.Complete(
								new ConsList<ILambdaValue>(
									headValue,
									ConvertList(substitutions, itemType, tail)).As<IListValue<ILambdaValue>>())),
				() => StackMonad.Complete(ListValue.Empty<ILambdaValue>().As<IListValue<ILambdaValue>>()));
		}

		public virtual IStackAction<ILambdaValue> ConvertValue(
			Substitutions substitutions,
			MetaType type,
			IUniversalDataReader reader)
		{
			return type.CompositeOrNamed(
				substitutions,
				(name, composite) =>
				{
					switch (name)
					{
						case "ACTION":
							// The reader is captured and converted only when the action runs, not
							// while this value is built.
							return Maybe.Just(
								StackMonad.Complete(
									new SimpleAction(
										() => ConvertValue(substitutions, composite.Members[1], reader)))
								.As<IStackAction<ILambdaValue>>());

						case "LIST":
							return Maybe.Just(ConvertList(substitutions, composite.Members[1], reader.ReadArray())
								.As<IStackAction<ILambdaValue>>());

						case "STRUCT":
							// Struct parameters are zipped with the stored object members by
							// position, not by name, so both must list fields in the same order.
							// Zip stops at the shorter list, so extra members on either side are
							// ignored.
							return StructType.FromComposite(substitutions, composite)
								.Select(
								structType =>
									StackMonad.Complete(
										new StructValue(
											structType.Parameters.Members.Zip(
												((UniversalObjectType)reader.Type).Members,
												(param, member) =>
													ConvertValue(substitutions, param, reader.ReadProperty(member.Name))).ToCountable())));

						// A value tree is read as an object with a value property and a children
						// array. The children are converted with the whole tree type as their item
						// type, which recurses into each subtree.
						case "VALUETREE":
							return Maybe.Just(
								StackMonad.Complete(
									LambdaPair.Create(
										ConvertValue(
											substitutions,
											composite.Members[1],
											reader.ReadProperty(UniversalTreeType.ValueName)),
										ConvertList(
											substitutions,
											composite,
											reader.ReadProperty(UniversalTreeType.ChildrenName).ReadArray()))
									.As<ILambdaPair<ILambdaValue, IListValue<ILambdaValue>>>())
								.As<IStackAction<ILambdaValue>>());

						default:
							return Maybe.Nothing<IStackAction<ILambdaValue>>();
					}
				},
				name =>
				{
					switch (name)
					{
						case "STRING":
							return Maybe.Just(
								LambdaStackMonad.Complete(reader.ReadString() ?? "").As<IStackAction<ILambdaValue>>());

						case "NUM":
							return Maybe.Just(
								LambdaStackMonad.Complete(reader.ReadNumber()).As<IStackAction<ILambdaValue>>());

						case "BOOL":
							return Maybe.Just(
								LambdaStackMonad.Complete(reader.ReadBoolean()).As<IStackAction<ILambdaValue>>());

						default:
							return Maybe.Nothing<IStackAction<ILambdaValue>>();
					}
				})
				.Else(() => LambdaStackMonad.Fail(new Exception($"Cannot dump type '{type.ToString(substitutions, false, false)}'"), null));
		}
	}
}
