/*
 * Marks an ImageButton valid once its Source is non-null, re-checking whenever the Source property
 * changes, and reports each result to the optional page group. Attaching adds this validator to
 * the group's list and detaching removes it, so GroupBehavior must be set before attaching.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace CALDATO.Xamarin.Common.Behaviors
{
    /// <summary>
    /// This is the behavior for image validation. It can only be attached to <see cref="ImageButton"/> objects
    /// </summary>
    public class RequiredImageButtonBehavior : Behavior<ImageButton>, IValidator
    {
        #region Bindable Properties

        /// <summary>
        /// Writable bindable named "Required" with default false, backing IsValid; a button whose
        /// Source was set before attaching stays invalid until Source changes again.
        /// </summary>
        public static readonly BindableProperty IsValidPropertyKey = BindableProperty.Create("Required", typeof(bool), typeof(RequiredImageButtonBehavior), false, BindingMode.OneWay, null);
        #endregion

        #region IValidator

        public bool IsOptional => !IsRequired;

        public IGroupValidator<Page> GroupBehavior { get; set; }

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidPropertyKey); }
            private set { SetValue(IsValidPropertyKey, value); }
        }

        public bool IsRequired { get; set; } = true;

        #endregion

        #region Superclass Overrides

        protected override void OnAttachedTo(ImageButton bindable)
        {
            bindable.PropertyChanged += bindable_PropertyChanged;
            if (GroupBehavior != null)
            {
                GroupBehavior.ValidationBehaviors.Add(this);
            }
        }

        protected override void OnDetachingFrom(ImageButton bindable)
        {
            bindable.PropertyChanged -= bindable_PropertyChanged;
            if (GroupBehavior != null)
            {
                GroupBehavior.ValidationBehaviors.Remove(this);
            }
        }

        private void bindable_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Compares against the name of Image.SourceProperty, while the value read below is the
            // ImageButton's own Source.
            if (e.PropertyName.Equals(Image.SourceProperty.PropertyName))
            {
                IsValid = ((ImageButton)sender).Source != null;
                if (GroupBehavior != null)
                {
                    GroupBehavior.Update(this);
                }
            }
        }
        #endregion

    }
}
