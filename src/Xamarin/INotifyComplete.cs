namespace CALDATO.Xamarin.Common.Xamarin
{
    /// <summary>
    /// This Interface is use to define an Event that indicates readiness for a WaitForCompletion.
    /// </summary>
    public interface INotifyComplete
    {
        /// <summary>
        /// Raised to signal that a WaitForCompletion may proceed.
        /// </summary>
        void NotifyComplete();
    }
}
