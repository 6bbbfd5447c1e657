// Stand-in for the Plugin.Media package (Xam.Plugin.Media), which no registry serves: the
// stand-in device's camera and photo album. Both hold the picture file that the phone setting
// CALRILIO_PHOTO names, and a request returns it; without the setting the device has neither,
// and a request returns null, as when the user cancels.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new DeviceMedia();

        class DeviceMedia : IMedia
        {
            static string Photo
            {
                get
                {
                    var photo = Environment.GetEnvironmentVariable("CALRILIO_PHOTO");
                    return string.IsNullOrEmpty(photo) ? null : photo;
                }
            }

            public bool IsCameraAvailable
            {
                get { return Photo != null; }
            }

            public bool IsTakePhotoSupported
            {
                get { return Photo != null; }
            }

            public bool IsPickPhotoSupported
            {
                get { return Photo != null; }
            }

            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            {
                return Task.FromResult(Photo == null ? null : new MediaFile(Photo));
            }

            public Task<MediaFile> PickPhotoAsync(PickMediaOptions options)
            {
                return Task.FromResult(Photo == null ? null : new MediaFile(Photo));
            }
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        bool IsCameraAvailable { get; }

        bool IsTakePhotoSupported { get; }

        bool IsPickPhotoSupported { get; }

        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);

        Task<MediaFile> PickPhotoAsync(PickMediaOptions options);
    }

    public enum PhotoSize
    {
        Small,
        Custom
    }

    public class StoreCameraMediaOptions
    {
        public bool AllowCropping { get; set; }
        public bool RotateImage { get; set; }
        public PhotoSize PhotoSize { get; set; }
        public int CustomPhotoSize { get; set; }
        public int CompressionQuality { get; set; }
    }

    public class PickMediaOptions
    {
    }

    /// <summary>
    /// A photo on the device, read from its file.
    /// </summary>
    public class MediaFile
    {
        readonly string path;

        public MediaFile(string path)
        {
            this.path = path;
        }

        public Stream GetStream()
        {
            return File.OpenRead(path);
        }
    }
}
