/*
 * Attaches an empty continuation and returns without waiting. The task's result and any exception
 * are not read.
 */
using System.Threading.Tasks;

namespace ElneTia.Extensions {
    public static class TaskExtensions {

        public static void DoNotAwait( this Task task ) {
            task.ContinueWith( _ => { } );
        }

    }
}
