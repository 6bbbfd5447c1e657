// Stand-in for the Plugin.Media package (Xam.Plugin.Media), which no registry serves: the
// stand-in device has no camera and no photo album, so both report false and a request
// returns null, as when the user cancels.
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
            public bool IsCameraAvailable
            {
                get { return false; }
            }

            public bool IsPickPhotoSupported
            {
                get { return false; }
            }

            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            {
                return Task.FromResult<MediaFile>(null);
            }

            public Task<MediaFile> PickPhotoAsync(PickMediaOptions options)
            {
                return Task.FromResult<MediaFile>(null);
            }
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        bool IsCameraAvailable { get; }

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
