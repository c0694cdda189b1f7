/*
 * Event data that carries the RunningState reported by a state change.
 */
namespace TreeLanguage.Utils
{
  public class StateChangedEventArgs: System.EventArgs
  {
    public readonly RunningState State;
    public StateChangedEventArgs(RunningState runningState)
    {
      State = runningState;
    }
  }
}
