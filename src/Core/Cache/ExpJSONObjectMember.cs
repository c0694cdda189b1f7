/*
 * Object member whose string, number or boolean reads can be preset. Each ExpRead method stores a
 * function for one value kind. The matching ReadValue overload, when that function is set, takes
 * the value from it and returns to the container through ReturnToContainer instead of doing the
 * base read. The three kinds are independent, so setting only the string function leaves number
 * and boolean reads to the base class.
 */
using System;
using TreeLanguage.Core.TypeChecking;

namespace TreeLanguage.Core.Cache
{
	public class ExpJSONObjectMember : JSONObjectMember
	{
		private Func<string> _ExpReadString;
		private Func<double> _ExpReadNumber;
		private Func<bool> _ExpReadBoolean;

		public ExpJSONObjectMember(JSONItemFactory factory, UniversalType type, JSONObject parent, string name)
			: base(factory, type, parent, name)
		{
		}

		public void ExpReadString(Func<string> readString)
		{
			_ExpReadString = readString;
		}

		public void ExpReadNumber(Func<double> readNumber)
		{
			_ExpReadNumber = readNumber;
		}

		public void ExpReadBoolean(Func<bool> readBoolean)
		{
			_ExpReadBoolean = readBoolean;
		}

		public override JSONContainer ReadValue(out string value)
		{
			if (_ExpReadString != null)
			{
				// The stored function is called on every read, so it can yield a different value
				// each time.
				value = _ExpReadString();
				return this.ReturnToContainer();
			}

			return base.ReadValue(out value);
		}

		public override JSONContainer ReadValue(out double value)
		{
			if (_ExpReadNumber != null)
			{
				value = _ExpReadNumber();
				return this.ReturnToContainer();
			}

			return base.ReadValue(out value);
		}

		public override JSONContainer ReadValue(out bool value)
		{
			if (_ExpReadBoolean != null)
			{
				value = _ExpReadBoolean();
				return this.ReturnToContainer();
			}

			return base.ReadValue(out value);
		}
	}
}
