/*
 * Units of work run on an ActionStack. Each reports its source, and both Run and RunAsync return
 * whether the runner should pause. The generic forms add only a covariant result type, so T lives
 * in the type and not in any member.
 */
using System.Threading;
using System.Threading.Tasks;

namespace TreeLanguage.Utils
{
    public interface ISourced
    {
        IStackActionSource Source { get; }
    }

    public interface IAsyncStackAction : ISourced
    {
        /// <summary>
        /// The Boolean result asks the runner to pause after this action.
        /// </summary>
        Task<bool> RunAsync(ActionStack stack, CancellationToken abortToken, TaskContext taskContext);
    }

    public interface IStackAction : IAsyncStackAction,ISourced
    {
        /// <summary>
        /// Has the same Boolean pause meaning as RunAsync and takes the same stack, abort token and
        /// task context.
        /// </summary>
        bool Run(ActionStack stack,
            CancellationToken abortToken,
            TaskContext taskContext);
    }

    public interface IAsyncStackAction<out T> : IAsyncStackAction
    {
    }

    public interface IStackAction<out T> : IStackAction, IAsyncStackAction<T>
    {
    }

    /// <summary>
    /// Source of an action, ranked by an integer precedence.
    /// </summary>
    public interface IStackActionSource
    {
        int Precedence { get; }
    }
}
