using System.Threading.Tasks;

namespace CALDATO.Xamarin.Common.Services
{
    /// <summary>
    /// Feedback played after a scan succeeds or fails, with both sync and async forms.
    /// </summary>
    public interface IHapticFeedbackService
    {
        void ScanSuccessFeedback();
        Task ScanSuccessFeedbackAsync();
        void ScanFailureFeedback();
        Task ScanFailureFeedbackAsync();

        // Note - by design this interface does not have a null feedback option, however a service can be created
        // that implements this interface and has support for several different types of feedback, some of which can
        // be NONE.
    }
}
