/*
 * Marks a CollectionView valid when its ItemsSource yields at least one item. It re-checks only
 * when the ItemsSource property itself is replaced, not when items are added to or removed from
 * the same collection. The result is kept in IsValid, a required empty view gets RequiredColor as
 * its background, and the optional page group is then updated.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace CALDATO.Xamarin.Common.Behaviors
{
    /// <summary>
    /// This is the behavior for required <see cref="CollectionView"/>. This behavior validates that there is atleast
    /// one item in a collection.
    /// </summary>
    public class RequiredCollectionViewBehavior : Behavior<CollectionView>, IValidator
    {
        #region Bindable Properties

        /// <summary>
        /// Writable bindable registered under the name "Required" with default false. IsValid reads
        /// and writes it, so the view stays invalid until ItemsSource changes after attachment.
        /// </summary>
        public static readonly BindableProperty IsValidPropertyKey = BindableProperty.Create("Required", typeof(bool), typeof(RequiredCollectionViewBehavior), false, BindingMode.OneWay, null);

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
        public Color RequiredColor { get; set; } = SBColor.RequiredFieldBackgroundColor;

        #endregion

        #region Superclass Overrides

        protected override void OnAttachedTo(CollectionView bindable)
        {
            bindable.PropertyChanged += bindable_PropertyChanged;
            if (GroupBehavior != null)
            {
                GroupBehavior.ValidationBehaviors.Add(this);
            }
        }

        protected override void OnDetachingFrom(CollectionView bindable)
        {
            bindable.PropertyChanged -= bindable_PropertyChanged;
            if (GroupBehavior != null)
            {
                GroupBehavior.ValidationBehaviors.Remove(this);
            }
        }

        private void bindable_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CollectionView.ItemsSource))
            {
                var collectionView = (CollectionView)sender;
                var enumerator = collectionView.ItemsSource?.GetEnumerator();
                // Only the first MoveNext is needed: a null source or an empty list gives false,
                // and any source with one or more items gives true.
                bool notEmpty = enumerator != null && enumerator.MoveNext();
                IsValid = notEmpty;
                // Optional views keep a transparent background even when empty.
                collectionView.BackgroundColor = (notEmpty || IsOptional) ? Color.Transparent : RequiredColor;
                if (GroupBehavior != null)
                {
                    // Runs after the background is set, so the group polls the freshly stored
                    // IsValid.
                    GroupBehavior.Update(this);
                }
            }
        }

        #endregion
    }
}
