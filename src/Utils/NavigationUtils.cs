/*
 * Wraps Xamarin.Forms navigation so one flag chooses between the modal stack and the ordinary
 * navigation stack when pushing or popping.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CALDATO.Xamarin.Common.Utils
{
    public static class NavigationUtils
    {
        public static Task PushAsync(this INavigation navigation, Page page, bool animated, bool modal)
        {
            if (modal)
                return navigation.PushModalAsync(page, animated);
            return navigation.PushAsync(page, animated);
        }
        
        public static Task<Page> PopAsync(this INavigation navigation, bool animated, bool modal)
        {
            if (modal)
                return navigation.PopModalAsync(animated);
            return navigation.PopAsync(animated);
        }

        /// <summary>
        /// Runs the pop on the main thread and hands back the popped page.
        /// </summary>
        public static Task<Page> PopOnMainThreadAsync(this INavigation navigation, bool animated, bool modal) 
            => Device.InvokeOnMainThreadAsync(async () => await PopAsync(navigation, animated, modal));
    
    }
}
