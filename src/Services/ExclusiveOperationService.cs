/*
 * Hands out the reader or writer side of one async lock: concurrent operations share it, an
 * exclusive operation runs alone, and disposing the awaited handle releases it.
 */
using Nito.AsyncEx;

namespace CALDATO.Xamarin.Common.Services;

public class ExclusiveOperationService : IExclusiveOperationService
{
    private AsyncReaderWriterLock _rwLock;
    public ExclusiveOperationService()
    {
        _rwLock = new AsyncReaderWriterLock();
    }
    public AwaitableDisposable<IDisposable> ConcurrentOperationAsync() => _rwLock.ReaderLockAsync();

    public AwaitableDisposable<IDisposable> ExclusiveOperationAsync() => _rwLock.WriterLockAsync();
}
