/*
 * Stand-in for the Windows Runtime's Windows.Foundation async operation and event handler types,
 * and for System.WindowsRuntimeSystemExtensions, which lets .NET code await an operation or take
 * it as a Task. An operation here wraps a Task.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Foundation
{
    public enum AsyncStatus { Started, Completed, Canceled, Error }

    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public interface IAsyncOperation<TResult>
    {
        AsyncStatus Status { get; }
        TResult GetResults();
    }

    internal class AsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        internal readonly Task<TResult> Task;

        internal AsyncOperation(Task<TResult> task)
        {
            Task = task;
        }

        public AsyncStatus Status =>
            Task.IsCanceled ? AsyncStatus.Canceled :
            Task.IsFaulted ? AsyncStatus.Error :
            Task.IsCompleted ? AsyncStatus.Completed : AsyncStatus.Started;

        public TResult GetResults()
        {
            return Task.GetAwaiter().GetResult();
        }
    }

    internal static class AsyncOperation
    {
        internal static IAsyncOperation<T> Run<T>(Func<T> work)
        {
            return new AsyncOperation<T>(System.Threading.Tasks.Task.Run(work));
        }

        internal static IAsyncOperation<T> Done<T>(T result)
        {
            return new AsyncOperation<T>(System.Threading.Tasks.Task.FromResult(result));
        }
    }
}

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source)
        {
            // Only operations made by this stub convert, and any other IAsyncOperation throws
            // InvalidCastException here, while the real AsTask accepts any.
            return ((AsyncOperation<TResult>)source).Task;
        }

        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this IAsyncOperation<TResult> source)
        {
            return source.AsTask().GetAwaiter();
        }
    }
}
