// Stand-in for Plugin.Media (Xam.Plugin.Media). The camera, the gallery and the video camera hand
// over the files named by MILEVAN_CAMERA, MILEVAN_GALLERY and MILEVAN_VIDEO: the file is copied, as
// the camera app would save it, under <temp>/MILEVAN-media/<Directory>/<Name>, and a MediaFile for
// the copy is returned. A setting left unset means the user cancelled (null).
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    /// <summary>
    /// Only Directory and Name are used by this stub. PhotoSize, compression and camera choice are
    /// ignored, and the copy keeps the source file's bytes, where the library can resize and
    /// recompress the photo.
    /// </summary>
    public enum PhotoSize { Small, Medium, Large, Full, Custom, MaxWidthHeight }

    public enum CameraDevice { Rear, Front }

    public enum VideoQuality { Low = 0, Medium = 1, High = 2 }

    public class StoreMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
    }

    public class StoreCameraMediaOptions : StoreMediaOptions
    {
        public bool SaveToAlbum { get; set; }
        public int CompressionQuality { get; set; }
        public int CustomPhotoSize { get; set; }
        public PhotoSize PhotoSize { get; set; }
        public int? MaxWidthHeight { get; set; }
        public CameraDevice DefaultCamera { get; set; }
    }

    public class StoreVideoOptions : StoreCameraMediaOptions
    {
        public TimeSpan DesiredLength { get; set; }
        public VideoQuality Quality { get; set; }
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public int? MaxWidthHeight { get; set; }
        public int CompressionQuality { get; set; }
        public int CustomPhotoSize { get; set; }
    }

    public sealed class MediaFile
    {
        public MediaFile(string path) { Path = path; }

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);
    }

    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsCameraAvailable { get; }
        bool IsTakeVideoSupported { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null, CancellationToken token = default);
        Task<MediaFile> TakeVideoAsync(StoreVideoOptions options, CancellationToken token = default);
    }
}

namespace Plugin.Media
{
    using Plugin.Media.Abstractions;

    public static class CrossMedia
    {
        public static IMedia Current { get; } = new SettingsMedia();

        class SettingsMedia : IMedia
        {
            public Task<bool> Initialize() => Task.FromResult(true);
            /// <summary>
            /// Every capability here is a fixed true, whatever the machine has, while the library
            /// reports what the device supports.
            /// </summary>
            public bool IsCameraAvailable => true;
            public bool IsTakeVideoSupported => true;
            public bool IsTakePhotoSupported => true;
            public bool IsPickPhotoSupported => true;

            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default) =>
                Task.FromResult(Save("MILEVAN_CAMERA", options?.Directory, options?.Name));

            /// <summary>
            /// The options and the token are ignored here, so a picked photo is never resized or
            /// cancelled.
            /// </summary>
            public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null, CancellationToken token = default) =>
                Task.FromResult(Save("MILEVAN_GALLERY", null, null));

            public Task<MediaFile> TakeVideoAsync(StoreVideoOptions options, CancellationToken token = default) =>
                Task.FromResult(Save("MILEVAN_VIDEO", options?.Directory, options?.Name));

            static MediaFile Save(string setting, string directory, string name)
            {
                string source = Environment.GetEnvironmentVariable(setting);
                if (string.IsNullOrEmpty(source))
                    return null;
                string folder = Path.Combine(Path.GetTempPath(), "MILEVAN-media", directory ?? "");
                Directory.CreateDirectory(folder);
                string copy = Path.Combine(folder, string.IsNullOrEmpty(name) ? Path.GetFileName(source) : name);
                File.Copy(source, copy, true);
                return new MediaFile(copy);
            }
        }
    }
}
