/*
 * Shows busy state by running and enlarging a given ActivityIndicator, or by stopping it and
 * shrinking its scale and height to zero.
 */
using System;
using System.Threading.Tasks;
using CALDATO.Xamarin.Common.Xamarin;
using Xamarin.Forms;

namespace CALDATO.Xamarin.Common.Xamarin {
	public class BusySpinner : BusyBase, IBusy {
		public ActivityIndicator WaitIndicator { get; }

		public BusySpinner (ActivityIndicator waitIndicator,
							Action pushAction = null,
							Action popAction = null) : base (pushAction, popAction) {
			this.WaitIndicator = waitIndicator;
		}

		/// <summary>
		/// The changes are queued on the main thread, and the task returned is already complete, so
		/// it does not wait for them.
		/// </summary>
		protected override Task TurnOnAsync () {
			Device.BeginInvokeOnMainThread (() => {
				this.PushAction?.Invoke ();
				this.WaitIndicator.Scale = 1.5;
				this.WaitIndicator.IsRunning = true;
				this.WaitIndicator.HeightRequest = 42;
			});

			return Task.CompletedTask;
		}

		protected override Task TurnOffAsync () {
			Device.BeginInvokeOnMainThread (() => {
				this.PopAction?.Invoke ();
				this.WaitIndicator.Scale = 0;
				this.WaitIndicator.IsRunning = false;
				this.WaitIndicator.HeightRequest = 0;
			});

			return Task.CompletedTask;
		}
	}
}
