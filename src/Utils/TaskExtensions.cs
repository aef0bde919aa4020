/*
 * Attaches any tag object to a Task without keeping the task alive, using a static dictionary
 * keyed by weak references. Setting and reading a tag both look up the task's key with
 * ContainsTask. That method scans every entry and also drops entries whose task has been
 * collected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DNA.Utils
{
    public static class TaskExtensions
    {
        private static readonly Dictionary<WeakReference<Task>, object> TaskNames =
            new Dictionary<WeakReference<Task>, object>();

        public static void Tag(this Task pTask, object pTag)
        {
            if (pTask == null) return;
            var existingKey = ContainsTask(pTask);
            if (existingKey == null)
            {
                existingKey = new WeakReference<Task>(pTask);
            }

            // Tagging the same task again replaces its earlier tag. A null task is ignored.
            TaskNames[existingKey] = pTag;
        }

        public static object Tag(this Task pTask)
        {
            var existingKey = ContainsTask(pTask);
            // An untagged task, or one whose entry was already dropped, yields null.
            if (existingKey == null) return null;

            return TaskNames[existingKey];
        }

        private static WeakReference<Task> ContainsTask(Task pTask)
        {
            // The scan runs over a ToList copy, because removing dead entries while iterating the
            // dictionary itself would throw.
            foreach (
                var keyValuePair in
                    TaskNames.ToList())
            {
                var taskWeakReference = keyValuePair.Key;
                Task task;
                if (!taskWeakReference.TryGetTarget(out task))
                {
                    // WeakReference is dead
                    TaskNames.Remove(taskWeakReference);
                }
                else
                {
                    // Tasks are matched by reference, and each lookup costs one pass over all
                    // entries.
                    if (pTask == task)
                    {
                        return taskWeakReference;
                    }
                }
            }

            return null;
        }
    }
}
