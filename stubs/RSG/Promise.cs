// Stand-in for the RSG promises library (C-Sharp-Promise, not served by the registry): synchronous promises,
// chaining through returned promises; a rejection passes through Then and Catch to the next handler.
using System;
using System.Collections.Generic;

namespace RSG
{
	public enum PromiseState { Pending, Rejected, Resolved }

	public class PromiseStateException : Exception
	{
		public PromiseStateException(string message) : base(message) { }
	}

	public interface IPromise
	{
		IPromise Catch(Action<Exception> onRejected);
	}

	public interface IPromise<T>
	{
		PromiseState CurState { get; }
		void Done(Action<T> onResolved, Action<Exception> onRejected);
		IPromise Then(Action<T> onResolved);
		IPromise<U> Then<U>(Func<T, IPromise<U>> onResolved);
		IPromise<U> Then<U>(Func<T, U> transform);
		IPromise<T> Catch(Action<Exception> onRejected);
	}

	public class Promise<T> : IPromise<T>
	{
		List<Action> handlers = new List<Action>();
		T value;
		Exception error;

		public PromiseState CurState { get; private set; }

		public static IPromise<T> Resolved(T value)
		{
			var p = new Promise<T>();
			p.Resolve(value);
			return p;
		}

		public static IPromise<T> Rejected(Exception e)
		{
			var p = new Promise<T>();
			p.Reject(e);
			return p;
		}

		public void Resolve(T v)
		{
			Settle(PromiseState.Resolved);
			value = v;
			Flush();
		}

		public void Reject(Exception e)
		{
			Settle(PromiseState.Rejected);
			error = e;
			Flush();
		}

		void Settle(PromiseState state)
		{
			if (CurState != PromiseState.Pending)
				throw new PromiseStateException("Attempt to settle a promise that is already in state: " + CurState);
			CurState = state;
		}

		void Flush()
		{
			var list = handlers;
			handlers = new List<Action>();
			foreach (var h in list) h();
		}

		public void Done(Action<T> onResolved, Action<Exception> onRejected)
		{
			if (CurState == PromiseState.Pending) handlers.Add(() => Done(onResolved, onRejected));
			else if (CurState == PromiseState.Resolved) onResolved(value);
			else onRejected(error);
		}

		/// <summary>Runs a handler; what it throws rejects the next promise.</summary>
		internal static void Run(Action handler, Action<Exception> onThrow)
		{
			try { handler(); }
			catch (Exception e) { onThrow(e); }
		}

		public IPromise Then(Action<T> onResolved)
		{
			var result = new Promise();
			Done(v => Run(() => { onResolved(v); result.Resolve(); }, result.Reject), result.Reject);
			return result;
		}

		public IPromise<U> Then<U>(Func<T, IPromise<U>> onResolved)
		{
			var result = new Promise<U>();
			Done(v => Run(() => onResolved(v).Done(result.Resolve, result.Reject), result.Reject), result.Reject);
			return result;
		}

		public IPromise<U> Then<U>(Func<T, U> transform)
		{
			return Then((Func<T, IPromise<U>>)(v => Promise<U>.Resolved(transform(v))));
		}

		public IPromise<T> Catch(Action<Exception> onRejected)
		{
			var result = new Promise<T>();
			Done(result.Resolve, e => Run(() => { onRejected(e); result.Reject(e); }, result.Reject));
			return result;
		}
	}

	public class Promise : IPromise
	{
		readonly Promise<object> inner = new Promise<object>();

		public void Resolve() { inner.Resolve(null); }

		public void Reject(Exception e) { inner.Reject(e); }

		public IPromise Catch(Action<Exception> onRejected)
		{
			var result = new Promise();
			inner.Done(v => result.Resolve(), e => Promise<object>.Run(() => { onRejected(e); result.Reject(e); }, result.Reject));
			return result;
		}
	}
}
