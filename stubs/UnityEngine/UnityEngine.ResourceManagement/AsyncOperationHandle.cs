// Stand-in of the engine maker's UnityEngine.ResourceManagement AsyncOperationHandle: the handle of a load that has already completed; a Completed handler added afterwards is called at once.
using System;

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

        private sealed class Operation
        {
            public TObject Result;
            public AsyncOperationStatus Status;
            public Exception Exception;
        }
    }

    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }
}
