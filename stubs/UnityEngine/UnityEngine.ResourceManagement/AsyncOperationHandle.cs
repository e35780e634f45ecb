// Stand-in of the engine maker's UnityEngine.ResourceManagement AsyncOperationHandle: the handle of a load that has already completed; a Completed handler added afterwards is called at once.
using System;
using System.Threading.Tasks;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject>
    {
        private readonly Operation _operation;

        internal AsyncOperationHandle(TObject result, AsyncOperationStatus status, Exception exception)
        {
            _operation = new Operation { Result = result, Status = status, Exception = exception };
        }

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add => value?.Invoke(this);
            remove { }
        }

        public TObject Result => _operation != null ? _operation.Result : default;
        public AsyncOperationStatus Status => _operation?.Status ?? AsyncOperationStatus.None;
        public Exception OperationException => _operation?.Exception;
        public bool IsDone => _operation != null;
        public float PercentComplete => IsDone ? 1f : 0f;
        public Task<TObject> Task => System.Threading.Tasks.Task.FromResult(Result);

        public bool IsValid() => _operation != null;

        public TObject WaitForCompletion() => Result;

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> handle) => new AsyncOperationHandle(handle.Result, handle.Status, handle.OperationException);

        private sealed class Operation
        {
            public TObject Result;
            public AsyncOperationStatus Status;
            public Exception Exception;
        }
    }

    public struct AsyncOperationHandle
    {
        internal AsyncOperationHandle(object result, AsyncOperationStatus status, Exception exception)
        {
            Result = result;
            Status = status;
            OperationException = exception;
        }

        public object Result { get; }
        public AsyncOperationStatus Status { get; }
        public Exception OperationException { get; }
        public bool IsDone => Status != AsyncOperationStatus.None;
    }

    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }
}
