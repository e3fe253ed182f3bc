/*
 * Keeps the button's content in step with its ImageSource property. The static change callback
 * reuses the Image already in Content, or creates one with Stretch.None, and gives it the new
 * value as its Source.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TalmeTra.Views.CustomControl
{
    /// <summary>
    /// A button showing a picture: setting ImageSource replaces the button's content with an
    /// Image of it.
    /// </summary>
    public class ImageButton : Button
    {
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(ImageButton), new PropertyMetadata(null, new PropertyChangedCallback(ImageSource_PropertyChangedCallback)));

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        private static void ImageSource_PropertyChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs arg)
        {
            ImageButton button = obj as ImageButton;
            // Content that is not an Image, such as text, is replaced on the first change. A later
            // change to null keeps the Image but leaves it with no source.
            Image image = button.Content as Image;
            if (image == null)
            {
                image = new Image();
                image.Stretch = Stretch.None;
                button.Content = image;
            }
            image.Source = arg.NewValue as ImageSource;
        }
    }
}
