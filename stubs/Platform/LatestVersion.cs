// Stand-in for Plugin.LatestVersion (Xam.Plugin.LatestVersion): there is no store here, so the
// installed version is the latest, and opening the store shows a browser line.
using System.Threading.Tasks;

namespace Plugin.LatestVersion.Abstractions
{
    public interface ILatestVersion
    {
        Task<bool> IsUsingLatestVersion();
        Task OpenAppInStore();
    }
}

namespace Plugin.LatestVersion
{
    using Plugin.LatestVersion.Abstractions;

    public static class CrossLatestVersion
    {
        public static ILatestVersion Current { get; } = new NoStore();

        class NoStore : ILatestVersion
        {
            public Task<bool> IsUsingLatestVersion() => Task.FromResult(true);

            public Task OpenAppInStore()
            {
                Stubs.Screen.Show("browser: app store");
                return Task.CompletedTask;
            }
        }
    }
}
