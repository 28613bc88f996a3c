using System.Collections.Generic;
using Xamarin.Forms;

namespace CALDATO.Xamarin.Common.Behaviors
{
    /// <summary>
    /// This is the behavior for validating the entire page. Use an instance of this behavior within your view in order
    /// to enable input validation on the form. If any subordinate validation setting returns an error, this behavior will return
    /// an invalid status code.
    /// </summary>
    public abstract class PageValidatorBehavior<TViewValidatorType> : Behavior<Page>, IGroupValidator<Page>
    {
        #region Constructor

        protected PageValidatorBehavior()
        {          
        }
        #endregion

        #region Protected Properties

        protected Page ValidatedPage;

        #endregion

        #region Public Methods

        /// <summary>
        /// Polls all subordinate validator behaviors. If any validator returns an invalid status code, then this behavior will
        /// also  return invalid status code.
        /// </summary>
        public bool Update(IValidator callingValidator)
        {
            // Defaults for returning a valid status
            bool isValid = true;
            // Set only when at least one required validator is seen. Without one, the result comes
            // from the optional validators alone.
            bool containsValidators = false;
            bool isAtleastOneOptionalValid = false;

            // Poll each behavior and perform logical and
            foreach (var validator in ValidationBehaviors)
            {
                // The forcing behavior only asks for a new poll and must not affect the outcome.
                if (!(validator is ForceGroupValidationBehavior))
                {
                    // Required validators need to have means to evaluate if they can be evaluated individually
                    // e.g. "is it possible that Validation X passes and Validation Y not?"
                    // By default mandataroy fields need to be valid regardless
                    if (validator.IsRequired)
                    {
                        isValid &= validator.IsValid;
                        containsValidators = true;
                    }
                    //optional validators can pass independtly if a required validatoin is present
                    //e.g. height (mandatory), comment (optional)
                    else
                    {
                        isAtleastOneOptionalValid |= validator.IsValid;
                    }
                }
            }

            // If any required validator exists, the result is the AND of the required ones and
            // optional ones are ignored. For example, required valid and optional invalid gives
            // true. With only optional validators, one valid one is enough. An empty list gives
            // false.
            isValid = (containsValidators && isValid) || (!containsValidators && isAtleastOneOptionalValid);

            // Mark any change in validity then return new status
            var bChanged = IsValid != isValid;
            IsValid = isValid;

            // ValidityChanged is raised only on a transition. Because the default is false, an
            // update that finds the page invalid from the start raises nothing.
            if (bChanged)
            {
                ValidityChanged(isValid);
            }

            return isValid;
        }

        #endregion

        #region Public Bindable Properties

        /// <summary>
        /// Registered with TViewValidatorType as the owner and defaulting to false, so a page
        /// starts out invalid.
        /// </summary>
        public static readonly BindablePropertyKey IsValidPropertyKey = BindableProperty.CreateReadOnly(nameof(IsValid),
                   typeof(bool), typeof(TViewValidatorType), false, BindingMode.OneWayToSource);

        public static readonly BindableProperty IsValidProperty = IsValidPropertyKey.BindableProperty;

        #endregion

        #region IValidator

        /// <summary>
        /// Filled and emptied by the child behaviors as they attach and detach. Duplicates are not
        /// prevented, so a behavior added twice is polled twice and needs two removals.
        /// </summary>
        public IList<IValidator> ValidationBehaviors { get; } = new List<IValidator>();
        public abstract void ValidityChanged(bool isValid);

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            private set { SetValue(IsValidPropertyKey, value); }
        }
        #endregion

        #region Superclass Overrides

        protected override void OnAttachedTo(BindableObject bindable)
        {
            base.OnAttachedTo(bindable);
            ValidatedPage = (Page)bindable;
        }

        protected override void OnDetachingFrom(BindableObject bindable)
        {
            base.OnDetachingFrom(bindable);
            ValidatedPage = null;
        }

        #endregion
    }

}
