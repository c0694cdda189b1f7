/*
 * Handler signature for state change notifications, in the usual sender and event-args form.
 */
namespace TreeLanguage.Utils
{
    public delegate void StateChangedEventHandler(object sender, StateChangedEventArgs e);
}
