/*
 * Discards a task on purpose. The task is neither awaited nor observed, so its exceptions never
 * reach the caller.
 */
using System.Threading.Tasks;

namespace SymeFen
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Intentionally start a task and forget about it
        /// </summary>
        public static void Forget(this Task task)
        {
            // Intentionally do nothing
        }
    }
}
