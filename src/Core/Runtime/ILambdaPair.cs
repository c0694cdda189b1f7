using TreeLanguage.Utils;
using Utilities;

namespace TreeLanguage.Core.Runtime
{
    /// <summary>
    /// Both components are lazy actions and are run only when read.
    /// </summary>
    public interface ILambdaPair<out TFirst, out TSecont> : ILambdaValue
        where TFirst : ILambdaValue
        where TSecont : ILambdaValue
    {
        IStackAction<TFirst> First { get; }
        IStackAction<TSecont> Second { get; }
    }
}
