/*
 * Checks an input view's text as a phone number on every text change, after removing spaces,
 * dashes and parentheses, and stores the result in a read-only bindable IsValid. It then recolors
 * the view and, when GroupBehavior is set, asks the page group to recompute validity. Attaching
 * and detaching add and remove this validator from the group's list, so GroupBehavior must be set
 * before attaching.
 */
using System;
using Xamarin.Forms;
using System.Text.RegularExpressions;

namespace CALDATO.Xamarin.Common.Behaviors
{
    public class PhoneNumberValidatorBehavior : Behavior<InputView>, IValidator
    {
        /// <summary>
        /// Accepts an optional leading plus followed by 5 to 15 digits and nothing else.
        /// </summary>
        private const string phoneNumberRegex = @"^(\+)?\d{5,15}$";
        /// <summary>
        /// Default true, unlike the email validator, so an untouched field counts as valid until
        /// its text first changes.
        /// </summary>
        private static readonly BindablePropertyKey IsValidPropertyKey = BindableProperty.CreateReadOnly(nameof(IsValid),
            typeof(bool), typeof(PhoneNumberValidatorBehavior), true, BindingMode.OneWayToSource);
        public static readonly BindableProperty IsValidProperty = IsValidPropertyKey.BindableProperty;

        /// <summary>
        /// used to manipulate <see cref="PhoneNumberValidatorBehavior"/> behaviors defined in xaml 
        /// </summary>
        private InputView _InputView;

        #region Private Methods

        /// <summary>
        /// handles handleTextChanged
        /// </summary>
        private void HandleTextChanged(object sender, TextChangedEventArgs e)
        {
            // Example: "+1 (555) 123-4567" becomes "+15551234567", a plus and 11 digits, which
            // matches; "12-34" becomes "1234", only 4 digits, which fails. Dots and letters are
            // kept and so make the match fail.
            var text = (e.NewTextValue ?? string.Empty).Trim().Replace(" ", "").Replace("-", "").Replace("(", "").Replace(")", "");
            IsValid = Regex.IsMatch(text, phoneNumberRegex);
            ((InputView)sender).TextColor = IsValid ? Color.Default : InvalidColor;
            ((InputView)sender).BackgroundColor = (text.Length > 0 || IsOptional) ? Color.Transparent : RequiredColor;
            // Called after the colors are set, so the group reads the IsValid value just stored.
            if (GroupBehavior != null)
            {
                GroupBehavior.Update(this);
            }
        }

        #endregion

        #region IValidator

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            private set { SetValue(IsValidPropertyKey, value); }
        }

        public bool IsRequired { get; set; } = true;

        public bool IsOptional => !IsRequired;

        public Color InvalidColor { get; set; } = SBColor.InvalidInputTextColor;
        public Color RequiredColor { get; set; } = Color.Transparent;
        public IGroupValidator<Page> GroupBehavior { get; set; }

        #endregion

        #region Superclass Overrides

        protected override void OnAttachedTo(InputView bindable)
        {
            bindable.TextChanged += HandleTextChanged;
            if (GroupBehavior != null)
            {
                GroupBehavior.ValidationBehaviors.Add(this);
            }
            _InputView = bindable;
        }

        protected override void OnDetachingFrom(InputView bindable)
        {
            bindable.TextChanged -= HandleTextChanged;
            if (GroupBehavior != null)
            {
                GroupBehavior.ValidationBehaviors.Remove(this);
            }
            _InputView = null;
        }

        #endregion
    }
}
