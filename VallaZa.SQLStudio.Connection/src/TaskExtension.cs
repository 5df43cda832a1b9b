/*
 * Lets code await a Task and resume on a chosen TaskScheduler instead of the captured context.
 * ConfigureScheduler wraps the task in an awaitable whose awaiter schedules the continuation on
 * that scheduler through ContinueWith.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace VallaZa.SQLStudio.Connection
{
    public static class TaskExtension
    {
        /// <summary>
        /// Sets Return thread for a task.
        /// </summary>
        /// <param name="task"></param>
        /// <param name="scheduler"></param>
        /// <returns></returns>
        public static CustomTaskAwaitable ConfigureScheduler(this Task task, TaskScheduler scheduler) => new CustomTaskAwaitable(task, scheduler);
    }

    public struct CustomTaskAwaitable
    {
        private CustomTaskAwaiter awaitable;

        public CustomTaskAwaitable(Task task, TaskScheduler scheduler)
        {
            awaitable = new CustomTaskAwaiter(task, scheduler);
        }

        public CustomTaskAwaiter GetAwaiter() => awaitable;

        public struct CustomTaskAwaiter : INotifyCompletion
        {
            private Task task;
            private TaskScheduler scheduler;

            public CustomTaskAwaiter(Task task, TaskScheduler scheduler)
            {
                this.task = task;
                this.scheduler = scheduler;
            }

            public void OnCompleted(Action continuation)
            {
                // The continuation runs on scheduler whether the task succeeded, failed or was
                // cancelled, and GetResult then brings out the outcome.
                task.ContinueWith(x => continuation(), scheduler);
            }
            /// <summary>
            /// When the task has already finished, await carries on inline on the current thread
            /// and the scheduler is never used.
            /// </summary>
            public bool IsCompleted => task.IsCompleted;
            /// <summary>
            /// Rethrows the task's exception or cancellation to the awaiting code.
            /// </summary>
            public void GetResult() => task.GetAwaiter().GetResult();
        }
    }
}
