/*
 * Appends a left-aligned, word-wrapped label of font size 20, capped at three lines, to a
 * StackLayout, and adds nothing when isVisible is false, so a hidden label takes no space.
 */
using Xamarin.Forms;

namespace CALDATO.Xamarin.Common.Utils
{
    public static class ViewUtils
    {
        public static void AddLabel(this StackLayout stackLayout, string text, bool isVisible)
        {
            if (!isVisible)
                return;
            
            var label = new Label
            {
                Text = text,
                FontSize = 20,
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.WordWrap,
                MaxLines = 3,
            };
            stackLayout.Children.Add(label);
        }
    }
}
