/*
 * Defines the runtime's plain values: literals that compare by their wrapped value, host objects
 * wrapped as InternalValue, and helpers that turn a value into a string value. The literal and
 * fallback Stringify paths return a completed stack action carrying a StringValue, while the
 * IStackAction overloads first wait for the value to be evaluated. Literal subclasses supply only
 * StringifyValue, which formats the raw value for output.
 */
using System;
using Utilities;
using TreeLanguage.Utils;
using TreeLanguage.Core.LambdaEnvironment;

namespace TreeLanguage.Core.Runtime
{
    public abstract class LiteralValue<T> : ILiteralValue<T>
    {
        public T Value { get; private set; }
        object ILiteralValue.Value => Value;

        public LiteralValue(T value)
        {
            Value = value;
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        /// <summary>
        /// Equality is by Value only, so NumberValue(2) equals another NumberValue(2).
        /// Equals(object) casts to LiteralValue&lt;T&gt;, so a NumberValue never equals a
        /// StringValue even when their texts match.
        /// </summary>
        public bool Equals(LiteralValue<T> other)
        {
            if (other != null)
                return other.Value.Equals(Value);
            return false;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as LiteralValue<T>);
        }

        public override int GetHashCode()
        {
            // Hashes the wrapped value, so equal literals hash alike, matching Equals.
            return Value.GetHashCode();
        }

        /// <summary>
        /// Explicit implementation: the runtime calls this, and subclasses control only the text,
        /// through StringifyValue.
        /// </summary>
        IStackAction<ILiteralValue<string>> ILambdaValue.Stringify(StringifyOptions options)
        {
            return StackMonad.Complete(new StringValue(StringifyValue(options)));
        }

        public abstract string StringifyValue(StringifyOptions options);
    }

    public class NumberValue : LiteralValue<double>
    {
        public static readonly double DefaultValue = 0.0;
        public static readonly NumberValue Default = new NumberValue(DefaultValue);

        public NumberValue(double value)
            : base(value)
        {
        }

        public static string Stringify(double value)
        {
            // Invariant culture keeps the decimal point fixed, so 1.5 prints as 1.5 under any
            // locale.
            return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public override string StringifyValue(StringifyOptions options)
        {
            return NumberValue.Stringify(Value);
        }

        public static ILiteralValue<double> Create(double value)
        {
            return new NumberValue(value);
        }
    }

    public class BooleanValue : LiteralValue<Boolean>
    {
        public static readonly bool DefaultValue = false;
        public static readonly BooleanValue Default = new BooleanValue(DefaultValue);

        public BooleanValue(bool value)
            : base(value)
        {
        }

        public static string Stringify(bool value)
        {
            // Uses Parsing.Scanner's True and False strings for the two cases.
            return value ? Parsing.Scanner.True : Parsing.Scanner.False;
        }

        public override string StringifyValue(StringifyOptions options)
        {
            return BooleanValue.Stringify(Value);
        }

        public static ILiteralValue<bool> Create(bool value)
        {
            return new BooleanValue(value);
        }
    }

    public class StringValue : LiteralValue<string>
    {
        public static readonly string DefaultValue = "";
        public static readonly StringValue Default = new StringValue(DefaultValue);

        /// <summary>
        /// Null is rejected here, so Value, ToString and the escaping code can rely on a non-null
        /// string.
        /// </summary>
        public StringValue(string value)
            : base(value == null ? throw new ArgumentNullException("value", "Value of string literal cannot be null.") : value)
        {
        }

        /// <summary>
        /// Only double quote, tab, carriage return, newline and backslash are escaped, each as a
        /// backslash followed by a character; every other character is copied unchanged. For
        /// example, a tab becomes backslash-t.
        /// </summary>
        private static void EscapeCharacters(string text, System.Text.StringBuilder result)
        {
            foreach (char ch in text)
            {
                switch (ch)
                {
                    case '\"': result.Append("\\\""); break;
                    case '\t': result.Append("\\t"); break;
                    case '\r': result.Append("\\r"); break;
                    case '\n': result.Append("\\n"); break;
                    case '\\': result.Append("\\\\"); break;
                    default: result.Append(ch); break;
                }
            }
        }

        /// <summary>
        /// Same escaping, without surrounding quotes.
        /// </summary>
        public static string EscapeInside(string text)
        {
            var output = new System.Text.StringBuilder();
            EscapeCharacters(text, output);
            return output.ToString();
        }

        /// <summary>
        /// Wraps the escaped text in double quotes, so a value of one backslash comes out as four
        /// characters: quote, two backslashes, quote.
        /// </summary>
        public static string Escape(string text)
        {
            var output = new System.Text.StringBuilder();
            output.Append('\"');
            EscapeCharacters(text, output);
            output.Append('\"');
            return output.ToString();
        }

        public override string StringifyValue(StringifyOptions options)
        {
            // With LiteralStringOption present, the quoted and escaped form is returned; otherwise
            // the raw text comes back unquoted.
            if (options.HasType<StringifyOptions.LiteralStringOption>())
                return Escape(Value);
            else
                return Value;
        }

        public static ILiteralValue<string> Create(string value)
        {
            return new StringValue(value);
        }
    }

    /// <summary>
    /// Carries a host object through the runtime as an opaque value.
    /// </summary>
    public class InternalValue<T> : ILambdaValue
    {
        public readonly T Value;
        public readonly string Text;

        public InternalValue(T value, string text = null)
        {
            Value = value;
            Text = text;
        }

        public IStackAction<ILiteralValue<string>> Stringify(StringifyOptions options)
        {
            // An explicit display text wins when one is given; otherwise the default object text
            // for the type is used.
            if (Text != null)
                return LambdaStackMonad.Complete(Text);
            return LambdaValue.Stringify(this, options);
        }
    }
    public static class LambdaValue
    {
        /// <summary>
        /// Fallback for non-literal values: options are ignored and ToString supplies the text.
        /// </summary>
        public static IStackAction<ILiteralValue<string>> Stringify(ILambdaValue value, StringifyOptions options)
        {
            return StackMonad.Complete(new StringValue(value.ToString()));
        }

        public static IStackAction<ILiteralValue<string>> Stringify(this ILambdaValue value)
        {
            // These overloads default to StringifyOptions.Empty.
            return value.Stringify(StringifyOptions.Empty);
        }

        public static IStackAction<ILiteralValue<string>> Stringify(this IStackAction<ILambdaValue> value, StringifyOptions options)
        {
            // Waits for the action's value, then stringifies that value.
            return value.Continue((ILambdaValue val) => val.Stringify(options));
        }

        public static IStackAction<ILiteralValue<string>> Stringify(this IStackAction<ILambdaValue> value)
        {
            return Stringify(value, StringifyOptions.Empty);
        }        

        public static InternalValue<T> CreateInternal<T>(T value)
        {
            return new InternalValue<T>(value);
        }
    }
}
