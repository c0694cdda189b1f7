/*
 * Empty marker interfaces for tokens, number tokens and nodes; none declares members.
 */
namespace TreeLanguage.Parsing
{
    public interface IToken
    {
    }

    public interface INumberToken : IToken
    {
    }

    public interface INode
    {
    }
}
