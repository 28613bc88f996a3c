/*
 * Appends one name/value row to a Grid: a light-gray background across both columns, a caption in
 * column 0, a value label in column 1 bound to a property of the inherited binding context, and a
 * thin dark line along the row's bottom edge.
 */
using Xamarin.Forms;
using Binding = Xamarin.Forms.Binding;

namespace CALDATO.Xamarin.Common.Utils
{
    public static class GridExtensions
    {

        public static void AddNameBoundValue(this Grid grid, string label, string bindingPropertyName, int height = 40)
        {
            // The row index is the row count read before adding, so each call appends below
            // existing rows; e.g. with 3 rows, row = 3 and every child spans row 3 up to the
            // exclusive end 4.
            var row = grid.RowDefinitions.Count;
            grid.RowDefinitions.Add(new RowDefinition() {Height= height});
            // The background is added first so the labels added after it draw on top.
            grid.Children.Add(new BoxView {BackgroundColor = Color.LightGray,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill}, 0, 2, row, row + 1);
            grid.Children.Add(new Xamarin.AdjustableLabel
            {
                Text = label, 
                Margin = new Thickness(20, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                TextColor = SBColor.GridNameValueLabelColor
            }, 0, 1,row, row + 1);
            var valueLabel = new Xamarin.AdjustableLabel {
                Margin = new Thickness(0, 0, 20, 0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                TextColor = SBColor.GridNameValueValueColor
            };
            // The path is resolved against whatever BindingContext the label inherits from the
            // grid.
            valueLabel.SetBinding(Label.TextProperty, bindingPropertyName);
            grid.Children.Add(valueLabel, 1, 2, row, row + 1);
            // End alignment with a height request of 1 keeps this line at the row's bottom edge
            // instead of filling the row.
            grid.Children.Add(new BoxView()
            {
                BackgroundColor = Color.DarkGray,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.End,
                HeightRequest = 1.0
            }, 0, 2, row, row + 1);
        }
        
    }
}
