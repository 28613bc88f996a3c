using Xamarin.Forms;

namespace CALDATO.Xamarin.Common.Helpers
{
    /// <summary>
    /// The view over the camera while scanning: a text at the top and one at the bottom.
    /// </summary>
    public class ScannerOverlay : Grid
    {
        private readonly Label _topLabel = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Start, TextColor = Color.White };
        private readonly Label _bottomLabel = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.End, TextColor = Color.White };

        public ScannerOverlay()
        {
            Children.Add(_topLabel);
            Children.Add(_bottomLabel);
        }

        public string TopText
        {
            get => _topLabel.Text;
            set => _topLabel.Text = value;
        }

        public string BottomText
        {
            get => _bottomLabel.Text;
            set => _bottomLabel.Text = value;
        }
    }
}
