/*
 * Marks a Picker valid when its selected item has non-blank text, and tints a required, invalid
 * picker with RequiredColor. Attaching subscribes to selection changes and joins the group's list;
 * detaching undoes both. Each change sets IsValid before the color and before Update, so both
 * follow the new value.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace CALDATO.Xamarin.Common.Behaviors
{
    using Xamarin = global::Xamarin;

    public class RequiredPickerBehavior : Xamarin.Forms.Behavior<Xamarin.Forms.Picker>, IValidator
    {
        public static readonly BindableProperty IsValidPropertyKey = BindableProperty.Create("Required", typeof(bool), typeof(RequiredPickerBehavior), false);
        public bool IsValid
        {
            get { return (bool)GetValue(IsValidPropertyKey); }
            private set { SetValue(IsValidPropertyKey, value); }
        }

        public bool IsRequired { get; set; } = true;
        public bool IsOptional => !IsRequired;

        public Color RequiredColor { get; set; } = SBColor.RequiredFieldBackgroundColor;

        public IGroupValidator<Xamarin.Forms.Page> GroupBehavior { get; set; }

        protected override void OnAttachedTo(Picker bindable)
        {
            bindable.SelectedIndexChanged += bindable_SelectedIndexChanged;
            // GroupBehavior must be assigned before the behavior is attached, or this behavior
            // never joins the group's list.
            GroupBehavior?.ValidationBehaviors.Add(this);
        }

        protected override void OnDetachingFrom(Picker bindable)
        {
            bindable.SelectedIndexChanged -= bindable_SelectedIndexChanged;
            GroupBehavior?.ValidationBehaviors.Remove(this);
        }

        private void bindable_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A null selection gives null text and counts as invalid; until the first change,
            // IsValid keeps its default of false.
            IsValid = !String.IsNullOrWhiteSpace(((Picker)sender).SelectedItem?.ToString());
            ((Xamarin.Forms.Picker)sender).BackgroundColor = IsValid || IsOptional ? Color.Transparent : RequiredColor;
            GroupBehavior?.Update(this);
        }
    }
}
