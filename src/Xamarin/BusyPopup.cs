/*
 * Shows busy state through BusyOverlayPage. It queues the optional push or pop action on the main
 * thread without waiting for it, then awaits the page's own on or off call.
 */
using System;
using System.Threading.Tasks;
using CALDATO.Xamarin.Common.Pages;
using CALDATO.Xamarin.Common.Xamarin;
using Xamarin.Forms;

namespace CALDATO.Xamarin.Common.Xamarin {
	public class BusyPopup : BusyBase, IBusy {
		public BusyPopup (Action pushAction = null,
						  Action popAction = null) : base (pushAction, popAction) {
		}

		protected override async Task TurnOnAsync () {
			if (this.PushAction != null)
				Device.BeginInvokeOnMainThread (() => {
					this.PushAction?.Invoke ();
				});

			await BusyOverlayPage.TurnOnAsync ();
		}

		protected override async Task TurnOffAsync () {
			if (this.PopAction != null)
				Device.BeginInvokeOnMainThread (() => {
					this.PopAction?.Invoke ();
				});

			await BusyOverlayPage.TurnOffAsync ();
		}
	}
}
