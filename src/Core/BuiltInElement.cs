/*
 * Holds a built-in top element: a name, a closed type and the stack action that yields its lambda
 * value. All three are set once in the constructor and exposed read-only.
 */
using System;
using TreeLanguage.Core.TypeChecking;
using TreeLanguage.Parsing;
using TreeLanguage.Utils;

namespace TreeLanguage.Core
{
	public class BuiltInElement : IBuiltInElement
	{
		private readonly string _Name;
		private readonly ClosedType _Type;
		private readonly IStackAction<Runtime.ILambdaValue> _Thunk;

		public TopElementKind Kind => TopElementKind.BuiltIn;
		public string Name => this._Name;
		public ClosedType Type => this._Type;
		public IStackAction<Runtime.ILambdaValue> Thunk => this._Thunk;

		public BuiltInElement(string name, ClosedType type, IStackAction<Runtime.ILambdaValue> thunk)
		{
			this._Name = name;
			this._Type = type;
			this._Thunk = thunk;
		}
	}
}
