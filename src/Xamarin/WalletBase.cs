/*
 * Base for values in secure storage, scoped by a wallet id, using the ISharedSecureStorageService
 * from DependencyService with its default access group set at construction. Keys are stored as
 * "walletId:key", and an optional single-slot cache saves repeated reads.
 */
using System.Threading.Tasks;
using CALDATO.Xamarin.Common.Services;
using Xamarin.Forms;

namespace CALDATO.Xamarin.Common.Xamarin {
	public abstract class WalletBase {
		private string _walletId;
		/// <summary>
		/// One slot per instance, shared by every key; any Remove clears it.
		/// </summary>
		private string _cachedValue;

		private ISharedSecureStorageService _sharedSecureStorageService;

		public abstract Task<string> GetValueAsync ();
		public abstract Task SetValueAsync (string value);
		public abstract void Remove ();

		protected WalletBase (string defaultAccessGroup, string walletId) {
			this._sharedSecureStorageService = DependencyService.Get<ISharedSecureStorageService> ();
			this._sharedSecureStorageService.SetDefaultAccessGroup (defaultAccessGroup);
			this._walletId = walletId;
		}

		protected async Task<string> GetAsync (string key, bool cacheValue = false) {
			key = this.MakeWalletKey (key);
			string value;
			// A null cache falls through to storage, and only a non-null read is cached, so a
			// missing value is read again every time.
			if (cacheValue) {
				value = this._cachedValue;
				if (value != null)
					return value;
			}

			value = await this._sharedSecureStorageService.GetAsync (key);
			if (value != null && cacheValue)
				this._cachedValue = value;

			return value;
		}

		protected async Task SetAsync (string key, string value, bool cacheValue = false) {
			key = this.MakeWalletKey (key);
			// The cache takes the new value, even null, before the storage write is awaited.
			if (cacheValue)
				this._cachedValue = value;

			await this._sharedSecureStorageService.SetAsync (key, value);
		}

		protected void Remove (string key) {
			key = this.MakeWalletKey (key);
			this._cachedValue = null;
			this._sharedSecureStorageService.Remove (key);
		}

		public bool HasCachedValue => this._cachedValue != null;

		public string CachedValue => this._cachedValue;

		private string MakeWalletKey (string key) => $"{this._walletId}:{key}";
	}
}
