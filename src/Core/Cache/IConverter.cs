/*
 * Joins the two converter interfaces into one type; it adds no members.
 */
namespace TreeLanguage.Core.Cache
{
    public interface IConverter : ILambdaToUniversalConverter, IUniversalToLambdaConverter
    {
    }
}
