/*
 * Tracks whether a ZXing barcode image view has a barcode value. It listens to every property
 * change on the view and derives validity from BarcodeValue being non-null. It stores that
 * validity and notifies the group only when it flips, and unlike the picker and text behaviors it
 * sets no colors.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

namespace CALDATO.Xamarin.Common.Behaviors
{
    using Xamarin = global::Xamarin;

    public class RequiredZXingBarcodeImageViewBehavior : Xamarin.Forms.Behavior<ZXing.Net.Mobile.Forms.ZXingBarcodeImageView>, IValidator
    {
        public static readonly BindableProperty IsValidPropertyKey = BindableProperty.Create("Required", typeof(bool), typeof(RequiredZXingBarcodeImageViewBehavior), false);
        public bool IsValid
        {
            get { return (bool)GetValue(IsValidPropertyKey); }
            private set { SetValue(IsValidPropertyKey, value); }
        }

        public bool IsRequired { get; set; } = true;

        public IGroupValidator<Xamarin.Forms.Page> GroupBehavior { get; set; }

        protected override void OnAttachedTo(ZXingBarcodeImageView bindable)
        {
            bindable.PropertyChanged += bindable_PropertyChanged;
            GroupBehavior?.ValidationBehaviors.Add(this);
        }

        protected override void OnDetachingFrom(ZXingBarcodeImageView bindable)
        {
            bindable.PropertyChanged -= bindable_PropertyChanged;
            GroupBehavior?.ValidationBehaviors.Remove(this);
        }

        private void bindable_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var wasValid = IsValid;
            var isNowValid = ((ZXingBarcodeImageView)sender).BarcodeValue != null;
            // Any property change fires this handler, so comparing with the stored value keeps
            // unrelated changes, such as layout, from calling Update. A value set before attaching
            // is seen only on the next property change.
            if (wasValid != isNowValid)
            {
                IsValid = isNowValid;
                GroupBehavior?.Update(this);
            }
        }
    }
}
