/*
 * Generic completion wait: awaiting it yields a result of type T.
 */
using System.Threading.Tasks;

namespace CALDATO.Xamarin.Common.Xamarin
{
    public interface IWaitForCompletion<T>
    {
        Task<T> WaitForCompletionAsync();
    }
}
