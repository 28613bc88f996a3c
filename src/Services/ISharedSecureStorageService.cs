/*
 * Secure string storage addressed by access group and key. Get, set and remove each come with and
 * without an explicit group, and a default group can be set and read. Remove returns a bool, while
 * RemoveAll returns nothing.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System.Threading.Tasks;

namespace CALDATO.Xamarin.Common.Services
{
    public interface ISharedSecureStorageService
    {
        void SetDefaultAccessGroup(string defaultAccessGroup);
        string DefaultAccessGroup { get; }
        Task<string> GetAsync(string key);
        Task<string> GetAsync(string accessGroup, string key);
        Task SetAsync(string key, string value);
        Task SetAsync(string accessGroup, string key, string value);
        bool Remove(string key);
        bool Remove(string accessGroup, string key);
        void RemoveAll();
        void RemoveAll(string accessGroup);
    }
}
