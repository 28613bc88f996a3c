using CALDATO.Xamarin.Common.StandIns;
using CALDATO.Xamarin.Common.Utils;
using CALDATO.Xamarin.Common.ViewModel;
using CALDATO.Xamarin.Common.Xamarin;
using Xamarin.Forms;
using Xunit;

namespace CALDATO.Xamarin.Common.Tests;

public class AnswerPage : WaitableStringPage
{
    /// <summary>
    /// PageResult is what WaitForCompletionAsync returns once the page is popped.
    /// </summary>
    public void Answer(string answer) => PageResult = answer;
}

public class DoublingPage : ProcessModalDataPage<int, int>
{
    public int Result { get; private set; }
    /// <summary>
    /// Runs the callback set through SetProcessModalDataCallback with this page and the data, and
    /// keeps the value it returns.
    /// </summary>
    public async Task ProcessAsync(int data) => Result = await ProcessModalDataAsync(this, data);
    /// <summary>
    /// The page is its own result, so waiting for completion hands back this instance.
    /// </summary>
    public void Finish() => PageResult = this;
}

public class CountingViewModel : BaseViewModel
{
    /// <summary>
    /// Public counters that OnAppearing and OnDisappearing increase.
    /// </summary>
    public int Appeared, Disappeared;
    private int _count;
    /// <summary>
    /// validateValue rejects negative values, so setting -1 leaves _count at 0 and raises no
    /// change.
    /// </summary>
    public int Count { get => _count; set => SetProperty(ref _count, value, validateValue: (old, now) => now >= 0); }
    public override void OnAppearing() => Appeared++;
    public override void OnDisappearing() => Disappeared++;
}

public class Unobserved
{
    /// <summary>
    /// A plain property with no change notification, so a binding to it updates only when it is
    /// refreshed.
    /// </summary>
    public int Count { get; set; }
}

public class PageTests
{
    [Fact]
    public async Task WaitablePageReturnsItsResultOncePopped()
    {
        var app = TestApp.Start();
        var navigation = app.MainPage.Navigation;
        var page = new AnswerPage();
        await navigation.PushAsync(page, false, modal: false);
        // Setting the answer does not complete the wait; only the pop does.
        var waiting = page.WaitForCompletionAsync();
        page.Answer("yes");
        Assert.False(waiting.IsCompleted);
        await navigation.PopAsync(false, modal: false);
        Assert.Equal("yes", await waiting);

        // A modal page that is popped without an answer completes with null.
        var modal = new AnswerPage();
        await navigation.PushAsync(modal, false, modal: true);
        Assert.Same(modal, app.CurrentPage());
        await navigation.PopOnMainThreadAsync(false, modal: true);
        Assert.Null(await modal.WaitForCompletionAsync());
    }

    [Fact]
    public async Task ProcessModalDataPageRunsItsCallbackAndReturnsItsResult()
    {
        var app = TestApp.Start();
        var page = new DoublingPage();
        // The callback doubles its input, so processing 21 stores 42.
        page.SetProcessModalDataCallback((p, data) => Task.FromResult(data * 2));
        await app.MainPage.Navigation.PushModalAsync(page);
        await page.ProcessAsync(21);
        page.Finish();
        await app.MainPage.Navigation.PopModalAsync();
        Assert.Equal(42, page.Result);
        Assert.Same(page, await page.WaitForCompletionAsync());
    }

    [Fact]
    public async Task ViewModelOnABasePage()
    {
        var viewModel = new CountingViewModel();
        var changed = new List<string>();
        viewModel.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
        // The second IsBusy set is not a change, so IsNotBusy and IsBusy are raised once in total.
        // Count -1 fails validation and raises nothing, while Count 2 raises Count.
        viewModel.IsBusy = true;
        viewModel.IsBusy = true;
        viewModel.Count = -1;
        viewModel.Count = 2;
        Assert.Equal(new[] { "IsNotBusy", "IsBusy", "Count" }, changed);
        Assert.False(viewModel.IsNotBusy);
        // No page is bound to the view model yet, and the call must still complete.
        await viewModel.DisplayAlertAsync("nobody sees this");

        var app = TestApp.Start();
        var page = new BasePage { Title = "Counter", BindingContext = viewModel };
        await app.MainPage.Navigation.PushAsync(page);
        await viewModel.DisplayAlertAsync("hello");
        await app.MainPage.Navigation.PopAsync();
        // Pushing and popping the page calls OnAppearing and OnDisappearing once each on its
        // binding context. The alert is recorded with the page, and the page's Title serves as the
        // caption.
        Assert.Equal((1, 1), (viewModel.Appeared, viewModel.Disappeared));
        Assert.Equal((page, "Counter", "hello"), Assert.Single(FormsPlatform.Alerts));
        // On a BasePage, the wait indicator is a BusyPopup.
        Assert.IsAssignableFrom<BusyPopup>(((IWaitIndicator)page).WaitIndicator);
    }

    [Fact]
    public async Task PageExtensionsFindPagesAndAnswerOnTheMainThread()
    {
        var root = new ContentPage();
        var app = TestApp.Start(root);
        var top = new ContentPage();
        await app.MainPage.Navigation.PushAsync(top);
        // RootPage is the bottom of the navigation stack and CurrentPage is the top.
        Assert.Same(root, app.RootPage());
        Assert.Same(top, app.CurrentPage());

        FormsPlatform.AlertAnswer = false;
        FormsPlatform.ActionSheetAnswer = "B";
        Assert.False(await top.DisplayAlertOnMainThreadAsync("T", "M", "OK", "Cancel"));
        await top.DisplayAlertOnMainThreadAsync("T", "M", "OK");
        Assert.Equal("B", await top.DisplayActionSheetOnMainThreadAsync("Pick", "Cancel", null, "A", "B"));

        var label = new Label();
        label.SetBinding(Label.TextProperty, nameof(Unobserved.Count));
        var model = new Unobserved { Count = 1 };
        top.Content = label;
        top.BindingContext = model;
        model.Count = 5;
        // Unobserved raises no PropertyChanged, so the label keeps 1 until RefreshBinding rebinds
        // it and reads 5.
        Assert.Equal("1", label.Text);
        top.RefreshBinding();
        Assert.Equal("5", label.Text);
    }

    [Fact]
    public void LayoutHelpersAndControls()
    {
        TestApp.Start();
        var grid = new Grid { BindingContext = new { Name = "Ada", Age = 36 } };
        grid.AddNameBoundValue("Name", "Name");
        // Each call adds a row holding a name label and a value label bound to the given path. The
        // third argument sets that row's height, here 30.
        grid.AddNameBoundValue("Age", "Age", 30);
        Assert.Equal(2, grid.RowDefinitions.Count);
        Assert.Equal(30, grid.RowDefinitions[1].Height.Value);
        var labels = grid.Children.OfType<AdjustableLabel>().ToList();
        Assert.Equal(new[] { "Name", "Ada", "Age", "36" }, labels.Select(l => l.Text));
        Assert.Equal(1, Grid.GetRow(labels[3]));
        // The labels come in the order they were added (name, value, name, value), and each value
        // label takes GridNameValueValueColor.
        Assert.Equal(SBColor.GridNameValueValueColor, labels[1].TextColor);

        var stack = new StackLayout();
        stack.AddLabel("shown", true);
        // With false, AddLabel adds nothing, so only the shown label becomes a child.
        stack.AddLabel("hidden", false);
        Assert.Equal("shown", ((Label)Assert.Single(stack.Children)).Text);

        var webView = new HybridWebView();
        var received = new List<string>();
        webView.RegisterAction(received.Add);
        webView.InvokeAction("data");
        // Neither the null payload nor the call after Cleanup reaches the registered action, so
        // only data is received.
        webView.InvokeAction(null);
        webView.Cleanup();
        webView.InvokeAction("late");
        Assert.Equal(new[] { "data" }, received);
    }
}
