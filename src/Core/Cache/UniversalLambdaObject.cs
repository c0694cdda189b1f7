/*
 * Exposes a typed data source to the language as a built-in element. The constructor converts the
 * universal type into a closed language type marked for the term and action menus. Evaluating the
 * element converts whatever GetReader returns. Subclasses supply GetReader; the explicit variant
 * delegates it to a function.
 */
using System;
using TreeLanguage.Core.Runtime;
using TreeLanguage.Core.TypeChecking;
using TreeLanguage.Utils;

namespace TreeLanguage.Core.Cache
{
	public abstract class UniversalLambdaObject : IUniversalObject
	{
		private readonly UniversalType _Type;
		public UniversalType Type => _Type;

		public readonly IUniversalToLambdaConverter Converter;
		public readonly BuiltInElement Element;

		public abstract IUniversalDataReader GetReader();

		protected UniversalLambdaObject(
			IUniversalToLambdaConverter converter,
			string name,
			UniversalType type)
		{
			Converter = converter;
			_Type = type;
			var attributes = new AttributeSet(
			new ITypeAttribute[]
			{
				new MenuAttribute(MenuLocation.Term | MenuLocation.Action),
			});
			// The lambda delays the virtual GetReader call until evaluation. Calling it during
			// construction would reach ExplicitUniversalLambdaObject before its _GetReader field
			// is assigned.
			Element = new BuiltInElement(
				name,
				OpenType.Closed(Converter.ConvertType(Type), attributes),
				StackMonad.Replace(
					() => Converter.ConvertValue(this.GetReader())));
		}
	}

	public class ExplicitUniversalLambdaObject : UniversalLambdaObject
	{
		/// <summary>
		/// Invoked again on every evaluation of the element.
		/// </summary>
		private readonly Func<IUniversalDataReader> _GetReader;

		public ExplicitUniversalLambdaObject(
			IUniversalToLambdaConverter converter,
			string name,
			UniversalType type,
			Func<IUniversalDataReader> getReader)
			: base(converter, name, type)
		{
			_GetReader = getReader;
		}

		public override IUniversalDataReader GetReader()
		{
			return _GetReader();
		}
	}

	public abstract partial class TestUniversalLambdaObject : UniversalLambdaObject
	{
		public TestUniversalLambdaObject(
			IUniversalToLambdaConverter converter,
			string name,
			UniversalType type)
			: base(converter, name, type)
		{
		}
	}
}
