using CALDATO.Xamarin.Common.Behaviors;
using Xamarin.Forms;
using Xunit;

namespace CALDATO.Xamarin.Common.Tests;

public class TestPageValidator : PageValidatorBehavior<TestPageValidator>
{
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

        optional.Text = "note";
        Assert.False(validator.IsValid);
        required.Text = "value";
        Assert.True(validator.IsValid);
        required.Text = "other";
        required.Text = " ";
        Assert.False(validator.IsValid);
        Assert.Equal(new[] { true, false }, validator.Changes);
    }
}
