/*
 * A small promise that holds one value or a rejection reason and forwards it to at most one
 * chained promise. Each promise in a chain has its own onFulfill and onReject callbacks, which run
 * when it settles, and their result is what gets passed on. All gathers several promises into one
 * that resolves with a list.
 */
using System;
using System.Collections.Generic;

namespace Lantevan {
	public class Promise<T> : ICompletable {
		public T resolvedValue;
		public object rejectionReason;

		PromiseState _state;

		Func<T, T> _onFulfill;
		Func<object, T> _onReject;
		/// <summary>
		/// Only one successor is kept; calling Then again replaces it.
		/// </summary>
		Promise<T> _next;

		public Promise(Func<T, T> onFulfill = null, Func<object, T> onReject = null) {
			_onFulfill = onFulfill;
			_onReject = onReject;
		}

		public PromiseState state {
			get { return _state; }
		}

		public bool fulfilled {
			get { return _state == PromiseState.Fulfilled; }
		}

		public bool rejected {
			get { return _state == PromiseState.Rejected; }
		}

		public bool complete {
			get { return fulfilled || rejected; }
		}

		/// <summary>
		/// Rejected inputs count toward the total but add nothing to the list, so results arrive in
		/// completion order and may be fewer than the inputs. An empty collection leaves the
		/// returned promise pending.
		/// </summary>
		public static Promise<List<T>> All(ICollection<Promise<T>> promises) {
			var resolved = new List<T>();
			var resultCount = 0;
			var total = promises.Count;
			var all = new Promise<List<T>>();

			Func<T, T> onFulfill = (value) => {
				resolved.Add(value);
				resultCount++;

				TryAllComplete(resultCount, total, resolved, all);

				return value;
			};

			Func<object, T> onReject = (value) => {
				resultCount++;

				TryAllComplete(resultCount, total, resolved, all);

				return default(T);
			};

			foreach (var p in promises) {
				p.ThenFunc (onFulfill, onReject);
			}

			return all;
		}

		static void TryAllComplete(int resultCount, int total, List<T> resolved, Promise<List<T>> allPromise) {
			if (resultCount >= total) {
				allPromise.Resolve(resolved);
			}
		}

		public void Resolve(T value) {
			if (_state != PromiseState.Pending)
				return;

			_state = PromiseState.Fulfilled;

			if (_onFulfill != null) {
				try {
					value = _onFulfill(value);
				} catch (Exception ex) {
					// A throwing onFulfill is passed to onReject, whose result replaces the value;
					// without onReject the incoming value is kept.
					if (_onReject != null)
						value = _onReject(ex);
				}
			}

			resolvedValue = value;

			if (_next != null)
				_next.Resolve(resolvedValue);
		}

		public void Reject(object error) {
			if (_state != PromiseState.Pending)
				return;

			_state = PromiseState.Rejected;
			rejectionReason = error;
			resolvedValue = default(T);

			if (_onReject != null)
				resolvedValue = _onReject(error);

			// When onReject exists, its return value resolves the successor, turning the rejection
			// into a fulfillment.
			if (_next != null) {
				//Catch the error
				if (_onReject != null)
					_next.Resolve(resolvedValue);
				else
					 _next.Reject(error);
			}
		}

		public Promise<T> ThenFunc(Func<T, T> onFulfill, Func<object, T> onReject = null) {
			return Then(new Promise<T>(onFulfill, onReject));
		}

		public Promise<T> Then(Action<T> onFulfill, Func<object, T> onReject = null) {
			return Then (new Promise<T> ((v) => { onFulfill(v); return v; }, onReject));
		}

		public Promise<T> Then(Promise<T> promise) {
			_next = promise;

			// A successor attached after settlement is settled at once with the stored value or
			// reason.
			if (state == PromiseState.Fulfilled)
				promise.Resolve(resolvedValue);
			else if (_state == PromiseState.Rejected)
				promise.Reject(rejectionReason);

			return promise;
		}
	}
}
