/*
 * Tests check that WalletItem reads and writes its value through the shared secure storage
 * service. The value is stored under the given group with the key "walletId:name", and the item
 * then caches what it read.
 */
using CALDATO.Xamarin.Common.Services;
using CALDATO.Xamarin.Common.Xamarin;
using Xamarin.Forms;
using Xunit;

namespace CALDATO.Xamarin.Common.Tests;

public class WalletTests
{
    private readonly ISharedSecureStorageService _keychain;

    public WalletTests()
    {
        // The storage service is fetched only after TestApp.Start has run.
        TestApp.Start();
        _keychain = DependencyService.Get<ISharedSecureStorageService>();
    }

    [Fact]
    public async Task WalletItemStoresItsValueInTheKeychain()
    {
        var item = new WalletItem("group.wallet", "w1", "token");
        await item.SetValueAsync("abc");
        Assert.Equal("abc", await _keychain.GetAsync("group.wallet", "w1:token"));
        Assert.Equal("abc", await new WalletItem("group.wallet", "w1", "token").GetValueAsync());
    }

    [Fact]
    public async Task CacheMissingValuesRemovalAndSeparateWallets()
    {
        var item = new WalletItem("group.cache", "w2", "token");
        var other = new WalletItem("group.cache", "w3", "token");
        Assert.Null(await item.GetValueAsync());
        await _keychain.SetAsync("group.cache", "w2:token", "first");
        Assert.Equal("first", await item.GetValueAsync());
        // The stored value changes behind the item, but the cached "first" is still returned.
        await _keychain.SetAsync("group.cache", "w2:token", "behind");
        Assert.Equal("first", await item.GetValueAsync());
        Assert.Null(await other.GetValueAsync());

        // Remove clears both the cache and the stored entry, so the next read is null.
        item.Remove();
        Assert.False(item.HasCachedValue);
        Assert.Null(await _keychain.GetAsync("group.cache", "w2:token"));
        Assert.Null(await item.GetValueAsync());
    }
}
