// Stands in for AnimatedImage.Avalonia's ImageBehavior (package not served): AnimatedSource sets the image's
// source from an avares:// or file address; the picture is shown still (its first frame), not animated.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using System;

namespace AnimatedImage.Avalonia
{
    public class ImageBehavior : AvaloniaObject
    {
        public static readonly AttachedProperty<object> AnimatedSourceProperty =
            AvaloniaProperty.RegisterAttached<ImageBehavior, Image, object>("AnimatedSource");

        static ImageBehavior()
        {
            AnimatedSourceProperty.Changed.AddClassHandler<Image>((image, e) => image.Source = Load(e.NewValue));
        }

        public static object GetAnimatedSource(Image image) => image.GetValue(AnimatedSourceProperty);

        public static void SetAnimatedSource(Image image, object value) => image.SetValue(AnimatedSourceProperty, value);

        private static Bitmap Load(object source)
        {
            var uri = source as Uri ?? (source is string s ? new Uri(s, UriKind.RelativeOrAbsolute) : null);
            if (uri == null)
            {
                return null;
            }
            return uri.IsAbsoluteUri && uri.Scheme == "avares" ? new Bitmap(AssetLoader.Open(uri)) : new Bitmap(uri.IsAbsoluteUri ? uri.LocalPath : uri.OriginalString);
        }
    }
}
