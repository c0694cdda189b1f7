/*
 * Task states as bit patterns: Stopped is 1, Running 10 and Paused 12, so the value 0 names no
 * state.
 */
namespace TreeLanguage.Utils
{
    public enum TaskState
    {
        Stopped = 0x01, // 0b0001
        Running = 0b1010,
        Paused = 0b1100,
    }
}
