/*
 * WebView with a bindable Uri and an optional AndroidInitialScale, both null by default, plus one
 * string callback that is fired through InvokeAction.
 */
using System;
using Xamarin.Forms;
using CALDATO.Xamarin.Common.Services;

namespace CALDATO.Xamarin.Common.Xamarin {
	public class HybridWebView : WebView {
		Action<string> action;

		public static readonly BindableProperty UriProperty =
			BindableProperty.Create (propertyName: "Uri",
									 returnType: typeof (string),
									 declaringType: typeof (HybridWebView),
									 defaultValue: default (string));

		public string Uri {
			get { return (string) GetValue (UriProperty); }
			set { SetValue (UriProperty, value); }
		}

		public static readonly BindableProperty AndroidInitialScaleProperty =
			BindableProperty.Create (propertyName: "AndroidInitialScale",
									 returnType: typeof (int?),
									 declaringType: typeof (HybridWebView),
									 defaultValue: default (int?));

		public int? AndroidInitialScale {
			get => (int?) GetValue (AndroidInitialScaleProperty);
			set => SetValue (AndroidInitialScaleProperty, value);
		}

		/// <summary>
		/// Holds one callback: registering again replaces it, and Cleanup sets it to null.
		/// </summary>
		public void RegisterAction (Action<string> callback) {
			action = callback;
		}

		public void Cleanup () {
			action = null;
		}

		public void InvokeAction (string data) {
			// Calls with no callback or with null data are dropped silently.
			if (action == null || data == null) {
				return;
			}
			action.Invoke (data);
		}
	}
}
