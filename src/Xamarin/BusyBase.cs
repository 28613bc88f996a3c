/*
 * Counts nested busy requests on a stack so that callers share one indicator, calling TurnOnAsync
 * or TurnOffAsync only when the value at the top changes. Deferred pushes record a value without
 * touching the indicator, and the pop methods reconcile those entries as the stack unwinds. Each
 * pop needs an earlier push, because popping an empty Stack throws.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CALDATO.Xamarin.Common.Xamarin {
	public abstract class BusyBase : IBusy {
		private readonly Stack<BusySwitch> _stack = new Stack<BusySwitch>();

		protected abstract Task TurnOnAsync ();

		protected abstract Task TurnOffAsync ();

		protected Action PushAction { get; private set; }

		protected Action PopAction { get; private set; }

		protected BusyBase (Action pushAction = null,
							Action popAction = null) {
			this.PushAction = pushAction;
			this.PopAction = popAction;
		}

		public Task PushAsync (bool busy = true) => this.PushAsync ("Unknown", busy);
		public void PushDeferred (bool busy = true) => this.PushDeferred ("Unknown", busy);
		public Task PopAsync () => this.PopAsync ("Unknown");
		public Task PopDeferredAsync () => this.PopDeferredAsync ("Unknown");

		public async Task PushAsync (string caller, bool busy = true) {
			// An immediate push stores 1 for busy and 0 otherwise; an empty stack peeks as the
			// default 0.
			var newValue = (BusySwitch) (busy ? 1 : 0);
			_stack.TryPeek (out BusySwitch tos);
			// For example, PushAsync(true) on an empty stack turns the indicator on and leaves
			// [1]; a nested PushAsync(true) sees the same top and only pushes.
			if (newValue != tos) {
				if (busy)
					await this.TurnOnAsync ();
				else
					await this.TurnOffAsync ();
			}

			_stack.Push (newValue);
			Console.WriteLine ($"{Indent (0)}Push {newValue} {_stack.Count} - {caller}");
		}

		public void PushDeferred (string caller, bool busy = true) {
			// Stores 2 for busy without calling TurnOnAsync, so the indicator is left as it is.
			var newValue = (BusySwitch) (busy ? 2 : 0);
			_stack.Push (newValue);
			Console.WriteLine ($"{Indent (0)}PushDeferred {newValue} {_stack.Count} - {caller}");
		}

		public async Task PopAsync (string caller) {
			var oldValue = _stack.Pop ();
			_stack.TryPeek (out BusySwitch newValue);
			// A deferred entry under a popped On entry becomes On, so the indicator stays on.
			if (newValue == BusySwitch.DeferredOn && oldValue == BusySwitch.On) {
				// We remove the deferred value and change nothing and
				// ... Expectation
				newValue = BusySwitch.On;
				_stack.Pop ();
				_stack.Push (BusySwitch.On);
				Console.WriteLine (string.Format ($"{Indent (0)}Changed DeferredOn to On"));
			}

			// Popping a deferred entry never toggles the indicator.
			if (oldValue == BusySwitch.DeferredOn) {
				Console.WriteLine ($"{Indent (1)}Pop {newValue} {_stack.Count + 1} - {caller} (ignoring)");
				return;
			}

			// When the new top differs from the popped value, On turns the indicator on and any
			// other value, including an empty stack, turns it off.
			if (oldValue != newValue) {
				if (newValue == BusySwitch.On)
					await this.TurnOnAsync ();
				else
					await this.TurnOffAsync ();
			}

			Console.WriteLine ($"{Indent (1)}Pop {newValue} {_stack.Count + 1} - {caller}");
		}

		public async Task PopDeferredAsync (string caller) {
			var oldValue = _stack.Pop ();
			_stack.TryPeek (out BusySwitch newValue);

			//
			// This logic looks for a deferred push of a busy item
			//
			BusySwitch deferredValue;
			// The entry below the new top decides whether this pop is redundant, and one remaining
			// entry counts as Off. For example, popping [A,B,C] to [A,B] lifts B off to peek A,
			// then puts B back.
			if (_stack.Count == 1)
				deferredValue = BusySwitch.Off;
			else {
				var save = _stack.Pop ();
				_stack.TryPeek (out deferredValue);
				_stack.Push (save);
			}

			if (oldValue == deferredValue) {
				Console.WriteLine ($"{Indent (1)}PopDeferred {deferredValue} {_stack.Count + 1} - {caller} (ignoring)");
				return;
			}

			// This is a corner case
			if (newValue == BusySwitch.DeferredOn && oldValue == BusySwitch.On) {
				// We remove the deferred value and change nothing and
				// ... Expectation
				newValue = BusySwitch.On;
				_stack.Pop ();
				_stack.Push (BusySwitch.On);
				Console.WriteLine ($"{Indent (0)}Changed DeferredOn to On");
			}

			if (oldValue == BusySwitch.DeferredOn) {
				Console.WriteLine ($"{Indent (1)}PopDeferred {newValue} {_stack.Count + 1} - {caller} (ignoring)");
				return;
			}

			// End corner case

			if (oldValue != newValue) {
				if (newValue == BusySwitch.On)
					await this.TurnOnAsync ();
				else
					await this.TurnOffAsync ();
			}

			Console.WriteLine ($"{Indent (1)}PopDeferred {newValue} {_stack.Count + 1} - {caller}");
		}

		/// <summary>
		/// Indents three spaces per entry beyond the first; extra adds a level for pops, which are
		/// logged after the entry is removed.
		/// </summary>
		private string Indent (int extra = 0) => new string (' ', (_stack.Count + extra - 1) * 3);
	}
}
