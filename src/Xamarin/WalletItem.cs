/*
 * Stores one value under a fixed key in a wallet. Both get and set use the base cache, so reading
 * after a non-null SetValueAsync skips storage.
 */
using System.Threading.Tasks;
using CALDATO.Xamarin.Common.Services;
using Xamarin.Forms;

namespace CALDATO.Xamarin.Common.Xamarin {

	/// <summary>
	/// Store single value
	/// </summary>
	public class WalletItem : WalletBase {
		public string Key { get; }

		public WalletItem (string defaultAccessGroup, string walletId, string key) : base (defaultAccessGroup, walletId) {
			this.Key = key;
		}

		public override Task<string> GetValueAsync () => this.GetAsync (this.Key, true);

		public override Task SetValueAsync (string value) => this.SetAsync (this.Key, value, true);

		public override void Remove () => Remove (this.Key);
	}
}
