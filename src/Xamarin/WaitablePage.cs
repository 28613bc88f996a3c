/*
 * Lets a caller await WaitForCompletionAsync until the page disappears and then get PageResult,
 * which stays default unless a subclass sets it; the non-generic classes fix the result to object
 * or string.
 */
using Xamarin.Forms;
using System.Threading;
using System.Threading.Tasks;

namespace CALDATO.Xamarin.Common.Xamarin
{
	public class WaitablePage<T> :
		BasePage,
		IWaitForCompletion<T>
	{
		private SemaphoreSlim IsComplete { get; } = new SemaphoreSlim(0, 1);
		protected T PageResult { get; set; } = default;
		public async Task<T> WaitForCompletionAsync()
		{
			await IsComplete.WaitAsync();
			return this.PageResult;
		}
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			IsComplete.Release();
		}
	}
	public class WaitablePage : WaitablePage<object>
	{
	}

	public class WaitableStringPage : WaitablePage<string>
	{
	}
}
