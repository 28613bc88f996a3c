/*
 * Marks an Image valid once its Source is non-null, re-checking whenever the Source property
 * changes, and reports each result to the optional page group. Attaching adds this validator to
 * the group's list and detaching removes it, so GroupBehavior must be set before attaching.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace CALDATO.Xamarin.Common.Behaviors
{
    /// <summary>
    /// This is the behavior for image validation. It can only be attached to <see cref="Image"/> objects
    /// </summary>
    public class RequiredImageBehavior : Behavior<Image>, IValidator
    {
        #region Bindable Properties

        /// <summary>
        /// Writable bindable named "Required" with default false, backing IsValid; an image whose
        /// Source was set before attaching stays invalid until Source changes again.
        /// </summary>
        public static readonly BindableProperty IsValidPropertyKey = BindableProperty.Create("Required", typeof(bool), typeof(RequiredImageBehavior), false, BindingMode.OneWay, null);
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

        protected override void OnAttachedTo(Image bindable)
        {
            bindable.PropertyChanged += bindable_PropertyChanged;
            if (GroupBehavior != null)
            {
                GroupBehavior.ValidationBehaviors.Add(this);
            }
        }

        protected override void OnDetachingFrom(Image bindable)
        {
            bindable.PropertyChanged -= bindable_PropertyChanged;
            if (GroupBehavior != null)
            {
                GroupBehavior.ValidationBehaviors.Remove(this);
            }
        }

        private void bindable_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(Image.SourceProperty.PropertyName))
            {
                // Only the presence of a source is checked; no colors change here, unlike in the
                // text validators.
                IsValid = ((Image)sender).Source != null;
                if (GroupBehavior != null)
                {
                    GroupBehavior.Update(this);
                }
            }
        }
        #endregion

    }
}
