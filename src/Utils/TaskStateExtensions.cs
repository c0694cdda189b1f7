namespace TreeLanguage.Utils
{
    /// <summary>
    /// Provides convenient operations for converting between similar objects with the same names.
    /// </summary>
    public static class TaskStateExtensions
    {
        /// <summary>
        /// Converts the <see cref="TaskState"/> to <see cref="TaskControls"/>.
        /// </summary>
        /// <param name="state">
        /// The state to convert.
        /// </param>
        /// <returns>
        /// The converted value.
        /// </returns>
        public static TaskControls AsTaskControls(this TaskState state)
        {
            // This cast depends on TaskState and TaskControls sharing the same numeric values for
            // the names they share.
            return (TaskControls)state;
        }

        /// <summary>
        /// Converts the <see cref="TaskControls"/> to <see cref="TaskState"/>.
        /// </summary>
        /// <param name="controls">
        /// The controls to convert.
        /// </param>
        /// <returns>
        /// The converted value.
        /// </returns>
        public static TaskState AsState(this TaskControls controls)
        {
            // This is the reverse cast. Its value is meaningful only where the flag combination
            // has a matching TaskState member.
            return (TaskState)controls;
        }
    }
}
