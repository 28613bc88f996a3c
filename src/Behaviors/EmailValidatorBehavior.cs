/*
 * Validates an input view's text as an email address on every text change and stores the result in
 * a read-only bindable IsValid. It then recolors the view and asks an optional page group
 * validator to recompute page validity. The link to the group runs only through GroupBehavior:
 * attaching adds this validator to the group's list and detaching removes it, so GroupBehavior
 * must be set before the behavior is attached for the group to poll it.
 */
using System;
using Xamarin.Forms;
using System.Text.RegularExpressions;

namespace CALDATO.Xamarin.Common.Behaviors
{
    /// <summary>
    ///  This is the behavior for email validation. It can only be attached to <see cref="InputView"/> objects
    /// </summary>
    public class EmailValidatorBehavior : Behavior<InputView>, IValidator
    {
        /// <summary>
        /// Matched case-insensitively with a 250 ms limit in HandleTextChanged; if matching runs
        /// longer, Regex.IsMatch throws RegexMatchTimeoutException out of the event handler.
        /// </summary>
        private const string emailRegex = @"^(?("")("".+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))" +
            @"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$";

        /// <summary>
        /// Read-only with default false, so a freshly attached, untouched field counts as invalid
        /// until its text first changes; OneWayToSource pushes each new value out to a bound
        /// source.
        /// </summary>
        private static readonly BindablePropertyKey IsValidPropertyKey = BindableProperty.CreateReadOnly(nameof(IsValid),
            typeof(bool), typeof(EmailValidatorBehavior), false, BindingMode.OneWayToSource);
        public static readonly BindableProperty IsValidProperty = IsValidPropertyKey.BindableProperty;

        /// <summary>
        /// used to manipulate <see cref="EmailValidatorBehavior"/> behaviors defined in xaml 
        /// </summary>
        private InputView _InputView;

        #region Private Methods

        /// <summary>
        /// handles validation process when text in <see cref="InputView"/> changes
        /// </summary>
        private void HandleTextChanged(object sender, TextChangedEventArgs e)
        {
            // Null text becomes empty and surrounding spaces are dropped. Empty text never
            // matches, so an empty optional field is still reported invalid here, and only the
            // group's rule for optional validators can accept it.
            var text = e.NewTextValue?.Trim() ?? string.Empty;          
            IsValid = Regex.IsMatch(text, emailRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
           ((InputView)sender).TextColor = IsValid ? Color.Default : InvalidColor;
           ((InputView)sender).BackgroundColor = (text.Length > 0 || IsOptional) ? Color.Transparent : RequiredColor;
            // Runs after IsValid is stored, so the group polls the new value.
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
