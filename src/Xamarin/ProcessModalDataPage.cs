/*
 * Lets a caller await WaitForCompletionAsync until the page disappears and then read PageResult;
 * it also keeps a processing callback in a protected field.
 */
using Xamarin.Forms;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CALDATO.Xamarin.Common.Xamarin
{
	public class ProcessModalDataPage<T, TResult> :
		BasePage,
		ISetCallBackWithWaitForCompletion<T, TResult>,
		IWaitForCompletion<Page>
	{
		/// <summary>
		/// Starts at 0 with a maximum of 1, so a waiter blocks until OnDisappearing releases; a
		/// second release with no wait in between throws SemaphoreFullException.
		/// </summary>
		private SemaphoreSlim IsComplete { get; } = new SemaphoreSlim(0, 1);
		protected Page PageResult { get; set; }
		protected Func<Page, T, Task<TResult>> ProcessModalDataAsync = null;
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			IsComplete.Release();
		}
		public async Task<Page> WaitForCompletionAsync()
		{
			await IsComplete.WaitAsync();
			return this.PageResult;
		}
		public void SetProcessModalDataCallback(Func<Page, T, Task<TResult>> processModalDataFunction)
			=> ProcessModalDataAsync = processModalDataFunction;
	}
}
