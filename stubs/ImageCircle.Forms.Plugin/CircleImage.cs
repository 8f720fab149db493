// Stand-in for ImageCircle.Forms.Plugin (Xam.Plugins.Forms.ImageCircle): CircleImage is a plain Image
// here (the circle is drawing only).
namespace ImageCircle.Forms.Plugin.Abstractions
{
    public class CircleImage : Xamarin.Forms.Image
    {
    }
}
