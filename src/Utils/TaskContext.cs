namespace TreeLanguage.Utils
{
    using Utilities;

    /// <summary>
    /// Provides all the information available during the run of the associated TreeTask.
    /// </summary>
    public class TaskContext
    {
        /// <summary>
        /// Instantiates this context.
        /// </summary>
        /// <param name="userContext">
        /// The context object provided by the user.
        /// </param>
        /// <param name="taskId">
        /// The ID of the task running this context.
        /// </param>
        public TaskContext(
            IStackMonadContext userContext,
            long taskId)
        {
            // This is stored as given. Actions that need host access read it from here.
            this.UserContext = userContext;
            // The ID is unique for each task object in the process, so it tells apart runs made by
            // recreated tasks.
            this.TaskId = taskId;
        }

        /// <summary>
        /// The context object provided by the user.
        /// </summary>
        public readonly
            IStackMonadContext UserContext;

        /// <summary>
        /// The ID of the task running this context.
        /// </summary>
        public long TaskId;
    }
}
