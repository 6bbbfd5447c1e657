/*
 * Binds stored image bytes to an image view, wrapping them in a stream only when the image is
 * loaded.
 */
using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace CALRILIO
{
    /// <summary>
    /// Turns image bytes into an ImageSource; any other value gives no image.
    /// </summary>
    public class MyByteToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var bytes = value as byte[];
            if (bytes == null)
            {
                return null;
            }

            // Each call of the factory opens a new stream over the same array, so no reader gets a
            // stream already read to its end.
            return ImageSource.FromStream(() => new MemoryStream(bytes));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A binding that writes the image back to its source throws here.
            throw new NotSupportedException();
        }
    }
}
