/*
 * Lambda term subtype that adds no members of its own.
 */
namespace TreeLanguage.Core
{
    public interface IPlaceholderTerm : ILambdaTerm
    {
    }
}
