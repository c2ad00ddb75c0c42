// Stand-in for the platform's Windows Runtime async types, which can't be had here: IAsyncAction and
// IAsyncOperation<TResult> backed by a Task, with the extension methods that turn one into the other.
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Foundation
{
    /// <summary>
    /// An asynchronous action with no result.
    /// </summary>
    public interface IAsyncAction
    {
    }

    /// <summary>
    /// An asynchronous operation with a result.
    /// </summary>
    public interface IAsyncOperation<TResult>
    {
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    /// <summary>
    /// An action that runs as the given task.
    /// </summary>
    internal sealed class TaskAsyncAction : IAsyncAction
    {
        internal Task Task;
    }

    /// <summary>
    /// An operation that runs as the given task.
    /// </summary>
    internal sealed class TaskAsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        internal Task<TResult> Task;
    }

    /// <summary>
    /// Converts between tasks and the Windows Runtime async types.
    /// </summary>
    public static class WindowsRuntimeSystemExtensions
    {
        public static Task AsTask(this IAsyncAction source)
        {
            return ((TaskAsyncAction)source).Task;
        }

        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source)
        {
            return ((TaskAsyncOperation<TResult>)source).Task;
        }

        public static IAsyncAction AsAsyncAction(this Task source)
        {
            return new TaskAsyncAction { Task = source };
        }

        public static IAsyncOperation<TResult> AsAsyncOperation<TResult>(this Task<TResult> source)
        {
            return new TaskAsyncOperation<TResult> { Task = source };
        }

        public static TaskAwaiter GetAwaiter(this IAsyncAction source)
        {
            return source.AsTask().GetAwaiter();
        }

        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this IAsyncOperation<TResult> source)
        {
            return source.AsTask().GetAwaiter();
        }
    }
}
