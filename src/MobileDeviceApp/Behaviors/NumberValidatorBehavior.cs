/*
 * Marks an attached InputView valid or invalid on every text change, depending on whether its text
 * parses as a double, and exposes the result through the read-only IsValid property and the text
 * colour.
 */
using Xamarin.Forms;
using CALDATO.Xamarin.Common;

namespace MobileDeviceApp.Behaviors {
	public class NumberValidatorBehavior : Behavior<InputView> {
		/// <summary>
		/// A read-only bindable property can only be set through this key, so only the private
		/// setter changes IsValid; it starts false.
		/// </summary>
		static readonly BindablePropertyKey IsValidPropertyKey =
			BindableProperty.CreateReadOnly (propertyName: "IsValid",
										returnType: typeof (bool),
										declaringType: typeof (NumberValidatorBehavior),
										defaultValue: false);

		public static readonly BindableProperty IsValidProperty = IsValidPropertyKey.BindableProperty;

		// Default to the SBColor.InvalidInputTextColor, but allow customization after the behavior is attached
		public Color InvalidColor { get; set; } = SBColor.InvalidInputTextColor;

		public bool IsValid {
			get => (bool) base.GetValue (IsValidProperty);
			private set => base.SetValue (IsValidPropertyKey, value);
		}

		protected override void OnAttachedTo (InputView bindable) {
			bindable.TextChanged += bindable_TextChanged;
		}

		void bindable_TextChanged (object sender, TextChangedEventArgs e) {
			// TryParse uses the current culture, and null or empty text gives false, so a cleared
			// field shows InvalidColor.
			this.IsValid = double.TryParse (e.NewTextValue, out double result);
			((InputView) sender).TextColor = this.IsValid ? Color.Default : this.InvalidColor;
		}

		protected override void OnDetachingFrom (InputView bindable) {
			bindable.TextChanged -= bindable_TextChanged;
		}
	}
}
