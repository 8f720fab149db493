// Stand-in for Rg.Plugins.Popup (2.x): PopupPage and the animation classes XAML sets (their values are
// only kept), and a popup stack: a pushed popup gets Application.Current as its parent and appears;
// popping makes it disappear. The console device shows the top of PopupStack.
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Interfaces.Animations;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace Rg.Plugins.Popup.Interfaces.Animations
{
    public interface IPopupAnimation
    {
    }
}

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions { Center, Left, Right, Top, Bottom }
}

namespace Rg.Plugins.Popup.Animations
{
    /// <summary>
    /// These values are only stored in this stub; nothing animates, unlike the library.
    /// </summary>
    public abstract class BaseAnimation : IPopupAnimation
    {
        public uint DurationIn { get; set; }
        public uint DurationOut { get; set; }
        public Easing EasingIn { get; set; }
        public Easing EasingOut { get; set; }
    }

    public class FadeBackgroundAnimation : BaseAnimation
    {
        public bool HasBackgroundAnimation { get; set; }
    }

    public class FadeAnimation : FadeBackgroundAnimation
    {
    }

    public class ScaleAnimation : FadeAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; }
        public double ScaleOut { get; set; }
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(IPopupAnimation), typeof(PopupPage));

        public IPopupAnimation Animation
        {
            get => (IPopupAnimation)GetValue(AnimationProperty);
            set => SetValue(AnimationProperty, value);
        }
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupStackNavigation();

        class PopupStackNavigation : IPopupNavigation
        {
            readonly List<PopupPage> stack = new List<PopupPage>();

            public IReadOnlyList<PopupPage> PopupStack => stack;

            /// <summary>
            /// The animate flag is ignored and the task is already complete, so a caller never
            /// waits for an animation.
            /// </summary>
            public Task PushAsync(PopupPage page, bool animate = true)
            {
                page.Parent = Application.Current;
                stack.Add(page);
                page.SendAppearing();
                return Task.CompletedTask;
            }

            public Task PopAsync(bool animate = true)
            {
                // Popping an empty stack does nothing here, where the library throws.
                if (stack.Count > 0)
                {
                    PopupPage page = stack[stack.Count - 1];
                    stack.RemoveAt(stack.Count - 1);
                    page.SendDisappearing();
                }
                return Task.CompletedTask;
            }
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation sender, PopupPage page, bool animate = true) =>
            PopupNavigation.Instance.PushAsync(page, animate);

        public static Task PopPopupAsync(this INavigation sender, bool animate = true) =>
            PopupNavigation.Instance.PopAsync(animate);
    }
}
