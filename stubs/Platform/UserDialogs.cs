// Stand-in for Acr.UserDialogs: the loading dialog shows "loading: <title>" and "loading hidden"
// on the device screen. Instance works without Init.
namespace Acr.UserDialogs
{
    public enum MaskType { Black, Gradient, Clear, None }

    public interface IUserDialogs
    {
        void ShowLoading(string title = null, MaskType? maskType = null);
        void HideLoading();
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new ScreenDialogs();

        class ScreenDialogs : IUserDialogs
        {
            public void ShowLoading(string title = null, MaskType? maskType = null) => Stubs.Screen.Show("loading: " + title);

            public void HideLoading() => Stubs.Screen.Show("loading hidden");
        }
    }
}
