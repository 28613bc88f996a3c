/*
 * Names the scanner implementations and defines an async scan that returns text, with Cancel to
 * stop it.
 */
using System.Threading.Tasks;

namespace CALDATO.Xamarin.Common.Services
{
    public enum ScannerImpl
    {
        AVScanner,
        MobileScanner,
        ZXingScanner,
        ZXingNoBlackBoxScanner
    }

    public interface IQrMobileScanningService
    {
        Task<string> ScanAsync();
        void Cancel();
    }
}
