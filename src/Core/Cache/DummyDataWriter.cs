/*
 * A JSON item writer for the given type, on the default factory with the fixed name "dummy".
 */
namespace TreeLanguage.Core.Cache
{
    public class DummyDataWriter : JSONItemWriter
    {
        public DummyDataWriter(UniversalType type)
            : base(JSONItemFactory.Default, type, "dummy")
        {
        }
    }
}
