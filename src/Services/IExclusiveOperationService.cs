/*
 * Returns Nito.AsyncEx awaitable disposables for concurrent or exclusive work; callers await one,
 * then dispose it.
 */
using Nito.AsyncEx;
using System;

namespace CALDATO.Xamarin.Common.Services
{
    public interface IExclusiveOperationService
    {
        AwaitableDisposable<IDisposable> ConcurrentOperationAsync();
        AwaitableDisposable<IDisposable> ExclusiveOperationAsync();
    }
}
