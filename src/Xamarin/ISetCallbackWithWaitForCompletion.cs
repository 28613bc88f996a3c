/*
 * Lets a caller supply the async function that maps a page and a T to a TResult.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CALDATO.Xamarin.Common.Xamarin
{
    public interface ISetCallBackWithWaitForCompletion<T, TResult>
    {
        void SetProcessModalDataCallback(Func<Page, T, Task<TResult>> processModalDataFunction);
    }
}
