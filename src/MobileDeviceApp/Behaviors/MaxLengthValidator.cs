/*
 * Truncates the text of an attached InputView to MaxLength characters on every change, subscribing
 * in OnAttachedTo and unsubscribing in OnDetachingFrom.
 */
using Xamarin.Forms;

namespace MobileDeviceApp.Behaviors {

	public class MaxLengthValidator : Behavior<InputView> {

		/// <summary>
		/// Defaults to 0, so while it is unset any non-empty entry is cut to an empty string.
		/// </summary>
		public static readonly BindableProperty MaxLengthProperty =
			BindableProperty.Create (propertyName: "MaxLength",
									 returnType: typeof (int),
									 declaringType: typeof (MaxLengthValidator),
									 defaultValue: 0,
									 defaultBindingMode: BindingMode.OneWay);

		public int MaxLength {
			get => (int) base.GetValue (MaxLengthProperty);
			private set => base.SetValue (MaxLengthProperty, value);
		}

		protected override void OnAttachedTo (InputView bindable) {
			bindable.TextChanged += bindable_TextChanged;
		}

		private void bindable_TextChanged (object sender, TextChangedEventArgs e) {
			// Null and empty text fail the first test and are left alone. Assigning the shortened
			// text raises TextChanged again, but that pass finds the length equal to MaxLength and
			// stops. For MaxLength 3, "abcd" becomes "abc".
			if (e.NewTextValue?.Length > 0 && e.NewTextValue.Length > this.MaxLength)
				((InputView) sender).Text = e.NewTextValue.Substring (0, this.MaxLength);
		}

		protected override void OnDetachingFrom (InputView bindable) {
			bindable.TextChanged -= bindable_TextChanged;
		}
	}
}
