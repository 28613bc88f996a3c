/*
 * Tests check that field validation behaviors mark their views valid or invalid, colour them, and
 * report to a shared page validator whose overall validity depends on its required fields. Each
 * behavior is given the page validator as its GroupBehavior before it is added to a view. The
 * tests then change view properties and assert both the field's and the page's IsValid.
 * TestPageValidator records every validity change it receives, so the tests can also assert that
 * the page reports only real transitions.
 */
using CALDATO.Xamarin.Common.Behaviors;
using Xamarin.Forms;
using Xunit;

namespace CALDATO.Xamarin.Common.Tests;

/// <summary>
/// Page validator that keeps each ValidityChanged call, so tests can compare the exact sequence of
/// transitions.
/// </summary>
public class TestPageValidator : PageValidatorBehavior<TestPageValidator>
{
    /// <summary>
    /// Gets one entry per reported change, in order, so a repeated valid value must not add an
    /// entry.
    /// </summary>
    public List<bool> Changes { get; } = new();
    public override void ValidityChanged(bool isValid) => Changes.Add(isValid);
}

public class ValidationTests
{
    [Fact]
    public void PageValidityFollowsRequiredEntryAndChangesOncePerTransition()
    {
        var validator = new TestPageValidator();
        var required = new Entry();
        var optional = new Entry();
        var page = new ContentPage { Content = new StackLayout { Children = { required, optional } } };
        page.Behaviors.Add(validator);
        required.Behaviors.Add(new RequiredTextBehavior { GroupBehavior = validator });
        optional.Behaviors.Add(new RequiredTextBehavior { GroupBehavior = validator, IsRequired = false });
        TestApp.Start(page);

        // Filling only the optional entry leaves the page invalid, because the required entry is
        // still empty.
        optional.Text = "note";
        Assert.False(validator.IsValid);
        required.Text = "value";
        Assert.True(validator.IsValid);
        // "other" keeps the page valid, so no change is recorded; whitespace-only text then counts
        // as empty and flips it back, giving exactly true then false.
        required.Text = "other";
        required.Text = " ";
        Assert.False(validator.IsValid);
        Assert.Equal(new[] { true, false }, validator.Changes);
    }
}

public class FieldValidationTests
{
    /// <summary>
    /// xUnit builds a new instance for each test method, so every test starts with a fresh
    /// validator, page and Changes list.
    /// </summary>
    private readonly TestPageValidator _validator = new();
    private readonly ContentPage _page = new();

    public FieldValidationTests()
    {
        _page.Behaviors.Add(_validator);
        TestApp.Start(_page);
    }

    /// <summary>
    /// Both casts throw InvalidCastException if the behavior is not an IValidator or not a T; the
    /// group is set before the behavior is added to the view.
    /// </summary>
    private T Attach<T>(View view, Behavior behavior) where T : Behavior
    {
        ((IValidator)behavior).GroupBehavior = _validator;
        view.Behaviors.Add(behavior);
        return (T)behavior;
    }

    [Fact]
    public void EmailAndPhoneColourTheFieldAndUpdateTheGroup()
    {
        var email = new Entry();
        var emailBehavior = Attach<EmailValidatorBehavior>(email, new EmailValidatorBehavior { InvalidColor = Color.Purple, RequiredColor = Color.Yellow });
        // "bad@" shows InvalidColor as text colour, while non-empty text keeps the background
        // transparent.
        email.Text = "bad@";
        Assert.False(emailBehavior.IsValid);
        Assert.Equal(Color.Purple, email.TextColor);
        Assert.Equal(Color.Transparent, email.BackgroundColor);
        // Surrounding spaces and mixed case are still accepted as a valid address.
        email.Text = " Name@Example.COM ";
        Assert.True(emailBehavior.IsValid);
        Assert.Equal(Color.Default, email.TextColor);
        // Only empty text gets RequiredColor as background; null is invalid too, and the group
        // records just one flip to valid and one back.
        email.Text = "";
        Assert.Equal(Color.Yellow, email.BackgroundColor);
        email.Text = null;
        Assert.False(emailBehavior.IsValid);
        Assert.Equal(new[] { true, false }, _validator.Changes);

        var phone = new Entry();
        var phoneBehavior = Attach<PhoneNumberValidatorBehavior>(phone, new PhoneNumberValidatorBehavior { IsRequired = false, RequiredColor = Color.Yellow });
        // Only the "+1 (555) 123-4567" form passes; dotted, short, empty and null values fail, and
        // without InvalidColor set the text uses SBColor.InvalidInputTextColor.
        foreach (var (text, valid) in new[] { ("+1 (555) 123-4567", true), ("555.123.4567", false), ("1234", false), ("", false), (null, false) })
        {
            phone.Text = text;
            Assert.Equal(valid, phoneBehavior.IsValid);
            Assert.Equal(valid ? Color.Default : SBColor.InvalidInputTextColor, phone.TextColor);
        }
        // An optional field keeps a transparent background even when its text is null.
        Assert.Equal(Color.Transparent, phone.BackgroundColor);
    }

    [Fact]
    public void RequiredFieldsFollowTheirViews()
    {
        var editor = new Editor();
        var text = Attach<RequiredTextBehavior>(editor, new RequiredTextBehavior());
        editor.Text = "   ";
        Assert.False(text.IsValid);
        Assert.Equal(SBColor.RequiredFieldBackgroundColor, editor.BackgroundColor);
        editor.Text = "x";
        Assert.True(text.IsValid);

        // SelectedIndex -1 means nothing is selected, which counts as invalid.
        var picker = new Picker { ItemsSource = new[] { "a", "b" } };
        var pick = Attach<RequiredPickerBehavior>(picker, new RequiredPickerBehavior());
        picker.SelectedIndex = 1;
        Assert.True(pick.IsValid);
        picker.SelectedIndex = -1;
        Assert.False(pick.IsValid);

        var list = new CollectionView();
        var items = Attach<RequiredCollectionViewBehavior>(list, new RequiredCollectionViewBehavior());
        list.ItemsSource = new[] { 1 };
        Assert.True(items.IsValid);
        // An empty array and a null ItemsSource both count as invalid.
        list.ItemsSource = Array.Empty<int>();
        Assert.False(items.IsValid);
        Assert.Equal(SBColor.RequiredFieldBackgroundColor, list.BackgroundColor);
        list.ItemsSource = null;
        Assert.False(items.IsValid);

        var image = new Image();
        var imageBehavior = Attach<RequiredImageBehavior>(image, new RequiredImageBehavior());
        var button = new ImageButton();
        var buttonBehavior = Attach<RequiredImageButtonBehavior>(button, new RequiredImageButtonBehavior());
        // The chained assignment gives both views the same source, and clearing both makes both
        // invalid.
        image.Source = button.Source = "photo.png";
        Assert.True(imageBehavior.IsValid && buttonBehavior.IsValid);
        image.Source = button.Source = null;
        Assert.False(imageBehavior.IsValid || buttonBehavior.IsValid);
    }

    [Fact]
    public void BarcodeViewTellsTheGroupOnlyOnAFlip()
    {
        var view = new ZXing.Net.Mobile.Forms.ZXingBarcodeImageView();
        var behavior = Attach<RequiredZXingBarcodeImageViewBehavior>(view, new RequiredZXingBarcodeImageViewBehavior());
        view.BarcodeValue = "code";
        Assert.True(behavior.IsValid && _validator.IsValid);
        // Changing the value or an unrelated property while the view stays valid must not report
        // again to the group.
        view.BarcodeValue = "other";
        view.Opacity = 0.5;
        view.BarcodeValue = null;
        Assert.False(behavior.IsValid);
        Assert.Equal(new[] { true, false }, _validator.Changes);
    }

    [Fact]
    public void PageRulesForRequiredOptionalEmptyForcedAndDetached()
    {
        // Invalid optional fields never make the page invalid on their own.
        var optionalA = Attach<SettableViewValidityBehavior>(new BoxView(), new SettableViewValidityBehavior { IsRequired = false });
        var optionalB = Attach<SettableViewValidityBehavior>(new BoxView(), new SettableViewValidityBehavior { IsRequired = false });
        optionalA.IsValid = false;
        optionalB.IsValid = true;
        Assert.True(_validator.IsValid);

        var requiredView = new BoxView();
        var required = Attach<SettableViewValidityBehavior>(requiredView, new SettableViewValidityBehavior());
        required.IsValid = false;
        Assert.False(_validator.IsValid);
        required.IsValid = true;
        // Once the required field is valid again, an invalid optional field leaves the page valid.
        optionalB.IsValid = false;
        Assert.True(_validator.IsValid);

        var button = new Button();
        var force = Attach<ForceGroupValidationBehavior>(button, new ForceGroupValidationBehavior());
        required.IsValid = false;
        Assert.False(_validator.IsValid);
        // A new BindingContext on the button does not hide the invalid required field.
        button.BindingContext = new object();
        Assert.False(_validator.IsValid);

        // Clearing a view's behaviors removes them from the page's ValidationBehaviors.
        requiredView.Behaviors.Clear();
        Assert.DoesNotContain(required, _validator.ValidationBehaviors);
        optionalA.IsValid = false;
        Assert.False(_validator.IsValid);
        // With no behaviors left to check, Update returns false.
        _validator.ValidationBehaviors.Clear();
        Assert.False(_validator.Update(force));
        // Trace: valid at the first check, invalid when the required field fails, valid again, and
        // invalid at the next required failure, giving true, false, true, false.
        Assert.Equal(new[] { true, false, true, false }, _validator.Changes);
    }

    [Fact]
    public void NumberAndMaxLengthEntries()
    {
        var number = new Entry();
        // Added with no group, so only the field's own state and colour are checked.
        var numberBehavior = new MobileDeviceApp.Behaviors.NumberValidatorBehavior { InvalidColor = Color.Orange };
        number.Behaviors.Add(numberBehavior);
        number.Text = "12.5";
        Assert.True(numberBehavior.IsValid);
        Assert.Equal(Color.Default, number.TextColor);
        number.Text = "12a";
        Assert.False(numberBehavior.IsValid);
        Assert.Equal(Color.Orange, number.TextColor);

        var limited = new Entry();
        var maxLength = new MobileDeviceApp.Behaviors.MaxLengthValidator();
        // Sets MaxLength through its bindable property; longer text is cut to the first three
        // characters, shorter text and null are left as they are.
        maxLength.SetValue(MobileDeviceApp.Behaviors.MaxLengthValidator.MaxLengthProperty, 3);
        limited.Behaviors.Add(maxLength);
        limited.Text = "abcdef";
        Assert.Equal("abc", limited.Text);
        limited.Text = "ab";
        Assert.Equal("ab", limited.Text);
        limited.Text = null;
        Assert.Null(limited.Text);
    }

    [Fact]
    public void NegativeConverterNegatesBoolsBothWays()
    {
        var converter = new Converters.NegativeConverter();
        Assert.Equal(false, converter.Convert(true, typeof(bool), null, null));
        Assert.Equal(true, converter.ConvertBack(false, typeof(bool), null, null));
        // Non-bool input gives false from Convert, and null gives true from ConvertBack.
        Assert.Equal(false, converter.Convert("x", typeof(bool), null, null));
        Assert.Equal(true, converter.ConvertBack(null, typeof(bool), null, null));
    }
}
