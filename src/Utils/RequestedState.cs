/*
 * What a caller asks of a task: nothing, pause or stop.
 */
namespace TreeLanguage.Utils
{
    public enum RequestedState
    {
        None,
        Pause,
        Stop
    }
}
