using System.Threading.Tasks;
using CALDATO.Xamarin.Common.ViewModel;
using Xamarin.Forms;

namespace CALDATO.Xamarin.Common.Xamarin
{
	/// <summary>
	/// Joins a BaseViewModel binding context to the page: its OnAppearing and OnDisappearing follow
	/// the page's, and its alerts show on the page. The page's wait indicator is a BusyPopup.
	/// </summary>
	public class BasePage : ContentPage, IWaitIndicator
	{
		private BaseViewModel _viewModel;

		public IBusy WaitIndicator { get; } = new BusyPopup ();

		protected override void OnBindingContextChanged ()
		{
			base.OnBindingContextChanged ();
			if (_viewModel != null)
				_viewModel.DoDisplayAlert -= DisplayViewModelAlertAsync;
			_viewModel = BindingContext as BaseViewModel;
			if (_viewModel != null)
				_viewModel.DoDisplayAlert += DisplayViewModelAlertAsync;
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();
			_viewModel?.OnAppearing ();
		}

		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();
			_viewModel?.OnDisappearing ();
		}

		private Task DisplayViewModelAlertAsync (string message) => DisplayAlert (Title, message, "OK");
	}
}
