/*
 * A task's current run status, with Stopped as the default value 0.
 */
namespace TreeLanguage.Utils
{
    public enum RunningState
    {
        Stopped,
        Running,
        Paused
    }
}
