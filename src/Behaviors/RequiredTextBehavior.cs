/*
 * Marks an InputView valid when its text is not blank, and tints it with RequiredColor only when
 * it is required and invalid. Attaching subscribes to text changes and joins the group's list;
 * detaching reverses both.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace CALDATO.Xamarin.Common.Behaviors
{
    using Xamarin = global::Xamarin;

    public class RequiredTextBehavior : Xamarin.Forms.Behavior<Xamarin.Forms.InputView>, IValidator
    {
        public static readonly BindableProperty IsValidPropertyKey = BindableProperty.Create("Required", typeof(bool), typeof(RequiredTextBehavior), false);
        public bool IsValid
        {
            get { return (bool) GetValue(IsValidPropertyKey); }
            private set { SetValue(IsValidPropertyKey, value); }
        }

        public bool IsRequired { get; set; } = true;
        public bool IsOptional => !IsRequired;

        public Color RequiredColor { get; set; } = SBColor.RequiredFieldBackgroundColor;

        public IGroupValidator<Xamarin.Forms.Page> GroupBehavior { get; set; }

        protected override void OnAttachedTo(InputView bindable)
        {
            bindable.TextChanged += bindable_TextChanged;
            // Joins the group only if GroupBehavior is already set at attach time.
            GroupBehavior?.ValidationBehaviors.Add(this);
        }

        protected override void OnDetachingFrom(InputView bindable)
        {
            bindable.TextChanged -= bindable_TextChanged;
            GroupBehavior?.ValidationBehaviors.Remove(this);
        }

        private void bindable_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Whitespace counts as empty, so "  " is invalid. An optional field still gets a
            // transparent background while IsValid stays false, and the group is told either way.
            IsValid = !String.IsNullOrWhiteSpace(e.NewTextValue);
            ((InputView)sender).BackgroundColor = IsValid || IsOptional ? Color.Transparent : RequiredColor;
            GroupBehavior?.Update(this);
        }
    }
}
