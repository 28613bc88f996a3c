/*
 * Ties a button to a page group validator: whenever the button's binding context changes, it
 * resets its own IsValid to true and triggers a fresh group evaluation. Attaching adds it to the
 * group's list and detaching removes it, which needs GroupBehavior to be set beforehand.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace CALDATO.Xamarin.Common.Behaviors
{
    public class ForceGroupValidationBehavior : Behavior<Button>, IValidator
    {
        /// <summary>
        /// Default true; a OneWayToSource binding pushes each reset out to its source.
        /// </summary>
        private static readonly BindablePropertyKey IsValidPropertyKey = BindableProperty.CreateReadOnly(nameof(IsValid),
                   typeof(bool), typeof(ForceGroupValidationBehavior), true, BindingMode.OneWayToSource);
        public static readonly BindableProperty IsValidProperty = IsValidPropertyKey.BindableProperty;

        public IGroupValidator<Page> GroupBehavior { get; set; }

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            private set { SetValue(IsValidPropertyKey, value); }
        }

        public bool IsRequired { get; } = true;

        protected override void OnAttachedTo(Button bindable)
        {
            bindable.BindingContextChanged += bindable_BindingContextChanged;
            if (GroupBehavior != null)
            {
                GroupBehavior.ValidationBehaviors.Add(this);
            }
        }

        protected override void OnDetachingFrom(Button bindable)
        {
            bindable.BindingContextChanged -= bindable_BindingContextChanged;
            if (GroupBehavior != null)
            {
                GroupBehavior.ValidationBehaviors.Remove(this);
            }
        }

        /// <summary>
        /// The page group's Update skips this type when combining results, so this call
        /// re-evaluates only the other validators and may raise the page's validity change.
        /// </summary>
        private void bindable_BindingContextChanged(object sender, EventArgs e)
        {
            // Clear validation
            IsValid = true;

            if (GroupBehavior != null)
            {
                GroupBehavior.Update(this);
            }
        }
    }
}
