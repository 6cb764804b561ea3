/*
 * Turns a bound base64 string into a frozen WPF bitmap for display; converting back is refused.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace ElviNex.Controls.LiveView
{
    /// <summary>
    /// Turns a live-view frame's base64 text into an image; empty text gives no image.
    /// </summary>
    public class Base64ImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not string text || string.IsNullOrEmpty(text))
            {
                return null;
            }
            var image = new BitmapImage();
            image.BeginInit();
            // OnLoad decodes the whole stream during EndInit, so the bitmap no longer depends on
            // the MemoryStream.
            image.CacheOption = BitmapCacheOption.OnLoad;
            // Text that is not valid base64 throws FormatException here.
            image.StreamSource = new MemoryStream(System.Convert.FromBase64String(text));
            image.EndInit();
            // Once frozen, the bitmap is read-only and can be used from other threads.
            image.Freeze();
            return image;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
