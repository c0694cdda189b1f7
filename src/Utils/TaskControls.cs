/*
 * Each control has its own bit, so controls combine; for example, Pause | Resume is 6.
 */
using System;

namespace TreeLanguage.Utils
{
    [Flags]
    public enum TaskControls
    {
        None = 0,
        Start = 1,
        Pause = 1 << 1,
        Resume = 1 << 2,
        Stop = 1 << 3
    }
}
