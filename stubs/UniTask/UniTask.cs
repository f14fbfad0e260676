// Stand-in for UniTask: UniTask and UniTask<T> (over System.Threading.Tasks, with an async method
// builder), UniTaskCompletionSource<T>, SwitchToMainThread (continues in the frame loop), and
// awaiting a UnityWebRequest's send (throws UnityWebRequestException on failure, as UniTask does).
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        /// <summary>
        /// Backed by a System.Threading.Tasks.Task, unlike UniTask, whose value wraps its own
        /// pooled completion sources; a default value awaits as already complete, as in UniTask.
        /// </summary>
        internal readonly Task task;
        internal UniTask(Task task) { this.task = task; }
        public TaskAwaiter GetAwaiter() => (task ?? Task.CompletedTask).GetAwaiter();
        public static SwitchToMainThreadAwaitable SwitchToMainThread() => default;
        public static UniTask CompletedTask => new UniTask(Task.CompletedTask);
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        /// <summary>
        /// A default UniTask&lt;T&gt; holds no task here, so awaiting it throws, whereas UniTask
        /// completes it at once with default(T).
        /// </summary>
        internal readonly Task<T> task;
        internal UniTask(Task<T> task) { this.task = task; }
        public TaskAwaiter<T> GetAwaiter() => task.GetAwaiter();
        public bool IsCompleted => task.IsCompleted;
        public Task<T> AsTask() => task;
    }

    public sealed class UniTaskCompletionSource<T>
    {
        readonly TaskCompletionSource<T> source = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        public UniTask<T> Task => new UniTask<T>(source.Task);
        public bool TrySetResult(T result) => source.TrySetResult(result);
        public bool TrySetException(Exception exception) => source.TrySetException(exception);
        public bool TrySetCanceled() => source.TrySetCanceled();
    }

    public readonly struct SwitchToMainThreadAwaitable
    {
        public Awaiter GetAwaiter() => default;
        public readonly struct Awaiter : INotifyCompletion
        {
            public bool IsCompleted => EngineLoop.IsMainThread;
            public void GetResult() { }
            public void OnCompleted(Action continuation) => EngineLoop.Post(continuation);
        }
    }

    /// <summary>
    /// Each step is handed to the Task builder of System.Threading.Tasks, unlike UniTask's builder,
    /// which keeps the state machine in pooled runner objects run without Task.
    /// </summary>
    public struct AsyncUniTaskMethodBuilder
    {
        AsyncTaskMethodBuilder inner;
        public static AsyncUniTaskMethodBuilder Create() => new AsyncUniTaskMethodBuilder { inner = AsyncTaskMethodBuilder.Create() };
        public UniTask Task => new UniTask(inner.Task);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => inner.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => inner.SetStateMachine(stateMachine);
        public void SetResult() => inner.SetResult();
        public void SetException(Exception exception) => inner.SetException(exception);
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine) where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => inner.AwaitOnCompleted(ref awaiter, ref stateMachine);
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine) where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => inner.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }
    public struct AsyncUniTaskMethodBuilder<T>
    {
        AsyncTaskMethodBuilder<T> inner;
        public static AsyncUniTaskMethodBuilder<T> Create() => new AsyncUniTaskMethodBuilder<T> { inner = AsyncTaskMethodBuilder<T>.Create() };
        public UniTask<T> Task => new UniTask<T>(inner.Task);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => inner.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => inner.SetStateMachine(stateMachine);
        public void SetResult(T result) => inner.SetResult(result);
        public void SetException(Exception exception) => inner.SetException(exception);
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine) where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => inner.AwaitOnCompleted(ref awaiter, ref stateMachine);
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine) where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => inner.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    public sealed class UnityWebRequestException : Exception
    {
        public UnityWebRequest UnityWebRequest { get; }
        public UnityWebRequest.Result Result { get; }
        public string Error { get; }
        public string Text { get; }
        public long ResponseCode { get; }
        public UnityWebRequestException(UnityWebRequest request) : base(request.error)
        { UnityWebRequest = request; Result = request.result; Error = request.error; ResponseCode = request.responseCode; Text = request.downloadHandler?.text; }
    }

    public static class UnityAsyncExtensions
    {
        public static UnityWebRequestAwaiter GetAwaiter(this UnityWebRequestAsyncOperation operation) => new UnityWebRequestAwaiter(operation);
        /// <summary>Completes in the frame loop; a request that did not succeed throws UnityWebRequestException.</summary>
        public readonly struct UnityWebRequestAwaiter : INotifyCompletion
        {
            readonly UnityWebRequestAsyncOperation operation;
            public UnityWebRequestAwaiter(UnityWebRequestAsyncOperation operation) { this.operation = operation; }
            public bool IsCompleted => operation.isDone;
            public UnityWebRequest GetResult()
            {
                var request = operation.webRequest;
                if (request.result != UnityWebRequest.Result.Success) throw new UnityWebRequestException(request);
                return request;
            }
            public void OnCompleted(Action continuation) => operation.completed += _ => continuation();
        }
    }
}
