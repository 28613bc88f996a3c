using System.Threading.Tasks;

namespace CALDATO.Xamarin.Common.Xamarin
{
    /// <summary>
    /// This control calls a pair of functions when a busy indicator should be created or destroyed.
    /// </summary>
    public interface IBusy
    {
        /// <summary>
        /// Push the busy flag but do not effect the busy indicator, return immediately.
        /// </summary>
        /// <param name="busy">true => start busy indicator if not start, false => does not effect busy indicator</param>
        Task PushAsync(bool busy = true);

        /// <summary>
        /// Push the busy flag but do not effect the busy indicator, wait in a fashion similar to a normal await.
        /// </summary>
        /// <param name="busy">true => start busy indicator if not start, false => does not effect busy indicator</param>
        void PushDeferred(bool busy = true);

        /// <summary>
        /// Pop the busy flag and stop busy indicator, return immediately.
        /// </summary>
        Task PopAsync();

        /// <summary>
        /// Pop the busy flag but do not effect the busy indicator, wait in a fashion similar to a normal await.
        /// </summary>
        Task PopDeferredAsync();

        /// <summary>
        /// Push the busy flag but do not effect the busy indicator, return immediately.
        /// </summary>
        /// <param name="caller">For logging, set this to name of the calling app function</param>
        /// <param name="busy">true => start busy indicator if not start, false => does not effect busy indicator</param>
        Task PushAsync(string caller, bool busy = true);

        /// <summary>
        /// Push the busy flag but do not effect the busy indicator, wait in a fashion similar to a normal await.
        /// </summary>
        /// <param name="caller">For logging, set this to name of the calling app function</param>
        /// <param name="busy">true => start busy indicator if not start, false => does not effect busy indicator</param>
        void PushDeferred(string caller, bool busy = true);

        /// <summary>
        /// Pop the busy flag and stop busy indicator, return immediately.
        /// </summary>
        /// <param name="caller">For logging, set this to name of the calling app function</param>
        Task PopAsync(string caller);

        /// <summary>
        /// Pop the busy flag but do not effect the busy indicator, wait in a fashion similar to a normal await.
        /// </summary>
        /// <param name="caller">For logging, set this to name of the calling app function</param>
        Task PopDeferredAsync(string caller);
    }
}
