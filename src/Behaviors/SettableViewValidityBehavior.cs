/*
 * Holds validity that outside code sets directly instead of reading it from the view. Attaching
 * and detaching only join and leave the group's list. The setter notifies the group on every
 * assignment, even when the value is unchanged.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

namespace CALDATO.Xamarin.Common.Behaviors
{
    using Xamarin = global::Xamarin;

    public class SettableViewValidityBehavior : Xamarin.Forms.Behavior<Xamarin.Forms.View>, IValidator
    {
        public static readonly BindableProperty IsValidPropertyKey = BindableProperty.Create("Required", typeof(bool), typeof(SettableViewValidityBehavior), false);
        public bool IsValid
        {
            get { return (bool)GetValue(IsValidPropertyKey); }
            set
            {
                SetValue(IsValidPropertyKey, value);
                GroupBehavior?.Update(this);
            }
        }

        public bool IsRequired { get; set; } = true;

        public IGroupValidator<Xamarin.Forms.Page> GroupBehavior { get; set; }

        protected override void OnAttachedTo(View bindable)
        {
            // Nothing is added if GroupBehavior is still null when the view receives this
            // behavior.
            GroupBehavior?.ValidationBehaviors.Add(this);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            GroupBehavior?.ValidationBehaviors.Remove(this);
        }
    }
}
