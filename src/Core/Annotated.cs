/*
 * Holds a value of one type together with attributes of another; both fields are set once in the
 * constructor.
 */
namespace TreeLanguage.Core
{
    public sealed class Annotated<TType, TAttributes>
    {
        public readonly TType Type;
        public readonly TAttributes Attributes;

        public Annotated(TType type, TAttributes attributes)
        {
            Type = type;
            Attributes = attributes;
        }
    }
}
