// Stand-in of the engine maker's UnityEngine.ResourceManagement AsyncOperationHandle: the handle of a load. A
// failed load has completed at once; a load that finds its asset completes on the next frame, as the
// resource manager calls back from its update. A Completed handler added after completion is called at once.
using System;
using System.Collections.Generic;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject>
    {
        private readonly Operation _operation;

        internal AsyncOperationHandle(TObject result, AsyncOperationStatus status, Exception exception)
        {
            _operation = new Operation { Result = result, Status = status, Exception = exception, Done = true };
        }

        /// <summary>A load that succeeds with the result of load on the next frame.</summary>
        internal AsyncOperationHandle(Func<TObject> load)
        {
            var operation = new Operation();
            _operation = operation;
            PendingOperations.Add(() =>
            {
                operation.Result = load();
                operation.Status = AsyncOperationStatus.Succeeded;
                operation.Done = true;
                Action<AsyncOperationHandle<TObject>> handlers = operation.Handlers;
                operation.Handlers = null;
                handlers?.Invoke(new AsyncOperationHandle<TObject>(operation));
            });
        }

        private AsyncOperationHandle(Operation operation)
        {
            _operation = operation;
        }

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add
            {
                if (_operation == null || _operation.Done)
                    value?.Invoke(this);
                else
                    _operation.Handlers += value;
            }
            remove { }
        }

        public TObject Result => _operation != null ? _operation.Result : default;
        public AsyncOperationStatus Status => _operation?.Status ?? AsyncOperationStatus.None;
        public Exception OperationException => _operation?.Exception;
        public bool IsDone => _operation != null && _operation.Done;

        private sealed class Operation
        {
            public TObject Result;
            public AsyncOperationStatus Status;
            public Exception Exception;
            public bool Done;
            public Action<AsyncOperationHandle<TObject>> Handlers;
        }
    }

    /// <summary>The loads that complete on the next frame; EngineLoop completes them at the frame's start.</summary>
    internal static class PendingOperations
    {
        private static List<Action> pending = new List<Action>();

        internal static void Add(Action complete) => pending.Add(complete);

        internal static void Clear() => pending.Clear();

        internal static void CompleteAll()
        {
            List<Action> completing = pending;
            pending = new List<Action>();
            foreach (Action complete in completing)
            {
                // As the resource manager does, an exception in a Completed handler is logged and the others go on.
                try
                {
                    complete();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }
}
