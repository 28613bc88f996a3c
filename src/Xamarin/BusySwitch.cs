/*
 * Internal busy state: off, on, or on but deferred.
 */
namespace CALDATO.Xamarin.Common.Xamarin
{
    internal enum BusySwitch
    {
        Off,
        On,
        DeferredOn
    }
}
