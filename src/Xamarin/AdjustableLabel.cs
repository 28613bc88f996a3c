using Xamarin.Forms;

namespace CALDATO.Xamarin.Common.Xamarin {

	/// <summary>
	/// Adjustable label. Needed for labels that need to dynamically change their font to given available space.
	/// Call InvalidateLayout() after setting size so the label can re-layout itself accordingly.
	/// </summary>
	public class AdjustableLabel : Label {

		/// <summary>
		/// The same as normal label except this decides if the label will adjust its fontsize to fit the available width, when set to true.
		/// </summary>
		//This a a bindable property so it can be set via a style, not just via code.
		public static readonly BindableProperty AdjustFontSizeToFitWidthProperty =
			BindableProperty.Create(nameof(AdjustFontSizeToFitWidth), typeof(bool), typeof(AdjustableLabel), true, BindingMode.TwoWay);

		/// <summary>
		/// The same as normal label except this decides if the label will adjust its fontsize to fit the available width, when set to true.
		/// </summary>
		public bool AdjustFontSizeToFitWidth
		{
			// Defaults to true, so every AdjustableLabel is marked for font fitting unless a style
			// or code turns it off. Nothing in this class changes the font size itself.
			get { return (bool)GetValue(AdjustFontSizeToFitWidthProperty); }
			set { SetValue(AdjustFontSizeToFitWidthProperty, value); }
		}
	}
}
