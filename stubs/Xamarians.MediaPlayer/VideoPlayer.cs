// Stand-in for Xamarians.MediaPlayer's VideoPlayer: a view holding Source and AutoPlay; setting Source
// shows "video: <source>" on the device screen.
using Xamarin.Forms;

namespace Xamarians.MediaPlayer
{
    public class VideoPlayer : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(string), typeof(VideoPlayer),
                propertyChanged: (player, oldValue, newValue) => Stubs.Screen.Show("video: " + newValue));

        public static readonly BindableProperty AutoPlayProperty =
            BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(VideoPlayer));

        public string Source
        {
            get => (string)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public bool AutoPlay
        {
            get => (bool)GetValue(AutoPlayProperty);
            set => SetValue(AutoPlayProperty, value);
        }
    }
}
