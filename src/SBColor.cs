/*
 * Holds shared colours as static properties built from hex strings or named colours. Each has a
 * public setter, so a replacement is seen only by code that reads it afterwards, such as
 * NumberValidatorBehavior when it is constructed.
 */
using Xamarin.Forms;

namespace CALDATO.Xamarin.Common {
	public static class SBColor {
		private const string sbOrange1 = "f49014";
		private const string sbOrange2 = "F28F2C";

		public static Color SBOrange { get; set; } = Color.FromHex (sbOrange1);
		public static Color Default { get; set; } = Color.FromHex (sbOrange1);
		public static Color PrimaryButton { get; set; } = Color.FromHex (sbOrange1);
		public static Color SecondaryButton { get; set; } = Color.FromHex ("f6a23c");
		public static Color RequiredFieldBackgroundColor { get; set; } = Color.Cornsilk;
		public static Color InvalidInputTextColor { get; set; } = Color.Red;
		public static Color GridNameValueLabelColor { get; set; } = Color.FromHex ("555555");
		public static Color GridNameValueValueColor { get; set; } = Color.FromHex ("555555");
	}
}
