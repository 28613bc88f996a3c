// Stand-ins for platform services that an app registers: haptic feedback (records each feedback
// played) and the device's shared keychain (values per access group, in memory).
using CALDATO.Xamarin.Common.Services;

namespace CALDATO.Xamarin.Common.StandIns
{
    public class HapticFeedback : IHapticFeedbackService
    {
        public List<string> Played { get; } = new List<string>();

        public void ScanSuccessFeedback() => Played.Add("success");
        public Task ScanSuccessFeedbackAsync() { ScanSuccessFeedback(); return Task.CompletedTask; }
        public void ScanFailureFeedback() => Played.Add("failure");
        public Task ScanFailureFeedbackAsync() { ScanFailureFeedback(); return Task.CompletedTask; }
    }

    public class SharedKeychain : ISharedSecureStorageService
    {
        /// <summary>
        /// Values live only in memory for this object's life, unlike a device keychain, which keeps
        /// them across runs.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> _groups = new Dictionary<string, Dictionary<string, string>>();

        public string DefaultAccessGroup { get; private set; }

        public void SetDefaultAccessGroup(string defaultAccessGroup) => DefaultAccessGroup = defaultAccessGroup;

        public Task<string> GetAsync(string key) => GetAsync(DefaultAccessGroup, key);

        public Task<string> GetAsync(string accessGroup, string key)
            => Task.FromResult(Group(accessGroup).TryGetValue(key, out var value) ? value : null);

        public Task SetAsync(string key, string value) => SetAsync(DefaultAccessGroup, key, value);

        public Task SetAsync(string accessGroup, string key, string value)
        {
            Group(accessGroup)[key] = value;
            return Task.CompletedTask;
        }

        public bool Remove(string key) => Remove(DefaultAccessGroup, key);

        public bool Remove(string accessGroup, string key) => Group(accessGroup).Remove(key);

        public void RemoveAll() => RemoveAll(DefaultAccessGroup);

        public void RemoveAll(string accessGroup) => Group(accessGroup).Clear();

        private Dictionary<string, string> Group(string accessGroup)
        {
            if (!_groups.TryGetValue(accessGroup ?? "", out var group))
                _groups[accessGroup ?? ""] = group = new Dictionary<string, string>();
            return group;
        }
    }
}
