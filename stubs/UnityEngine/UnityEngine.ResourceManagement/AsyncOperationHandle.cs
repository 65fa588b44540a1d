// Stand-in for Unity's ResourceManagement handles: an operation that is already finished when the handle is returned.
using System;
using System.Collections;
using System.Threading.Tasks;

namespace UnityEngine.ResourceManagement.AsyncOperations {
	public enum AsyncOperationStatus { None, Succeeded, Failed }

	internal sealed class AsyncOp {
		public object result;
		public AsyncOperationStatus status;
		public Exception exception;
		public bool released;

		public AsyncOp(object result, Exception exception) {
			this.result = result;
			this.exception = exception;
			status = exception == null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
			if (exception != null) Debug.LogException(exception);
		}
	}

	public struct AsyncOperationHandle<TObject> : IEnumerator, IEquatable<AsyncOperationHandle<TObject>> {
		internal readonly AsyncOp op;
		internal AsyncOperationHandle(AsyncOp op) { this.op = op; }

		/// <summary>
		/// A default handle gives default here, where Addressables throws for an invalid handle.
		/// </summary>
		public TObject Result => op != null && op.result is TObject r ? r : default;
		public AsyncOperationStatus Status => op?.status ?? AsyncOperationStatus.None;
		public bool IsDone => op != null;
		public float PercentComplete => op != null ? 1f : 0f;
		public Exception OperationException => op?.exception;
		public Task<TObject> Task => System.Threading.Tasks.Task.FromResult(Result);
		public bool IsValid() => op != null && !op.released;
		public TObject WaitForCompletion() => Result;
		public event Action<AsyncOperationHandle<TObject>> Completed { add { if (op != null) value(this); } remove { } }
		public event Action<AsyncOperationHandle> CompletedTypeless { add { if (op != null) value(this); } remove { } }

		public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> h) => new AsyncOperationHandle(h.op);
		public bool Equals(AsyncOperationHandle<TObject> other) => op == other.op;
		object IEnumerator.Current => null;
		bool IEnumerator.MoveNext() => !IsDone;
		void IEnumerator.Reset() { }
	}

	public struct AsyncOperationHandle : IEnumerator {
		internal readonly AsyncOp op;
		internal AsyncOperationHandle(AsyncOp op) { this.op = op; }

		public object Result => op?.result;
		public AsyncOperationStatus Status => op?.status ?? AsyncOperationStatus.None;
		public bool IsDone => op != null;
		public float PercentComplete => op != null ? 1f : 0f;
		public Exception OperationException => op?.exception;
		public Task<object> Task => System.Threading.Tasks.Task.FromResult(Result);
		public bool IsValid() => op != null && !op.released;
		public object WaitForCompletion() => Result;
		public AsyncOperationHandle<T> Convert<T>() => new AsyncOperationHandle<T>(op);
		public event Action<AsyncOperationHandle> Completed { add { if (op != null) value(this); } remove { } }
		object IEnumerator.Current => null;
		bool IEnumerator.MoveNext() => !IsDone;
		void IEnumerator.Reset() { }
	}
}
