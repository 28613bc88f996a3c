/*
 * Page helpers: find the root and topmost page of the application's main page, re-apply a binding
 * context, and show alerts or action sheets from any thread by dispatching them to the main
 * thread.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CALDATO.Xamarin.Common.Utils
{
    public static class PageExtensions
    {
        public static Page RootPage(this Application app) => app.MainPage.Navigation.RootPage();
        /// <summary>
        /// Index 0 is the bottom of the navigation stack; an empty stack throws.
        /// </summary>
        public static Page RootPage(this INavigation navigation) => navigation.NavigationStack[0];

        public static void RefreshBinding(this Page page)
        {
            if (page == null)
                return;
            var bindingContext = page.BindingContext;
            // Setting null first makes the second assignment a real change, so bindings
            // re-evaluate; assigning the same reference alone would not raise a change.
            page.BindingContext = null;
            page.BindingContext = bindingContext;
        }
        public static Page CurrentPage(this Application app)
        {
            var rootPage = app.RootPage();
            var modalStack = rootPage.Navigation.ModalStack;
            // Modal pages sit above the navigation stack, so the last modal page is current when
            // any exist; otherwise the last pushed page is.
            if (modalStack.Count > 0)
                return modalStack[modalStack.Count - 1];
            var navStack = rootPage.Navigation.NavigationStack;
            return navStack[navStack.Count - 1];
        }

        public static Task DisplayAlertOnMainThreadAsync(this Page page, string title, string message, string cancel) =>
            Device.InvokeOnMainThreadAsync(async () => await page.DisplayAlert(title, message, cancel));

        public static Task<bool> DisplayAlertOnMainThreadAsync(this Page page, string title, string message, string accept,
            string cancel) =>
            Device.InvokeOnMainThreadAsync(async () => await page.DisplayAlert(title, message, accept, cancel));
        
        public static Task<string> DisplayActionSheetOnMainThreadAsync(this Page page, string title,
            string cancel, string destruction, params string[] buttons) =>
            Device.InvokeOnMainThreadAsync(async () => await page.DisplayActionSheet(title, cancel, destruction, buttons));
        
    }
}
