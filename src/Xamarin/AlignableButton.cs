/*
 * Extends Button with bindable horizontal and vertical text alignment, both defaulting to
 * TextAlignment.Center with one-way binding. The class only stores these values and does no layout
 * of its own.
 */
using Xamarin.Forms;

namespace CALDATO.Xamarin.Common.Xamarin
{

	/// <summary>
	/// Enhances the Button control with a way to align text to a side of the control.
	/// </summary>
	public class AlignableButton : Button
	{
		/// <summary>
		/// Registered under the same name as its wrapper property, which reads and writes through
		/// GetValue and SetValue.
		/// </summary>
		public static readonly BindableProperty HorizontalContentAlignmentProperty =
			BindableProperty.Create("HorizontalContentAlignment", typeof(TextAlignment), typeof(AlignableButton), TextAlignment.Center, BindingMode.OneWay);

		public TextAlignment HorizontalContentAlignment
		{
			get => (TextAlignment)GetValue(HorizontalContentAlignmentProperty);
			set => SetValue(HorizontalContentAlignmentProperty, value);
		}

		public static readonly BindableProperty VerticalContentAlignmentProperty =
			BindableProperty.Create("VerticalContentAlignment", typeof(TextAlignment), typeof(AlignableButton), TextAlignment.Center, BindingMode.OneWay);

		public TextAlignment VerticalContentAlignment
		{
			get => (TextAlignment)GetValue(VerticalContentAlignmentProperty);
			set => SetValue(VerticalContentAlignmentProperty, value);
		}
	}
}
