// Stand-in for the Xam.Plugin.Media package: the camera and the gallery hand back the file the host put in StandIns.Phone.NextPhoto.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using StandIns;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Full,
        MaxWidthHeight
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
        public int? MaxWidthHeight { get; set; }
        public int CompressionQuality { get; set; } = 100;
        public bool SaveMetaData { get; set; } = true;
    }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
        public int? MaxWidthHeight { get; set; }
        public int CompressionQuality { get; set; } = 100;
        public bool SaveMetaData { get; set; } = true;
    }

    /// <summary>A photo file; each GetStream call asks the stream getter for a stream.</summary>
    public sealed class MediaFile : IDisposable
    {
        private Func<Stream> _streamGetter;

        public MediaFile(string path, Func<Stream> streamGetter)
        {
            Path = path;
            _streamGetter = streamGetter ?? throw new ArgumentNullException(nameof(streamGetter));
        }

        public string Path { get; }

        public Stream GetStream()
        {
            var getter = _streamGetter ?? throw new ObjectDisposedException(nameof(MediaFile));
            return getter();
        }

        public void Dispose() => _streamGetter = null;
    }

    public interface IMedia
    {
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new PhoneMedia();

        private sealed class PhoneMedia : IMedia
        {
            /// <summary>
            /// This stub always reports a camera, unlike the plugin, which reports whether the
            /// device has one and can take photos.
            /// </summary>
            public bool IsCameraAvailable => true;
            public bool IsTakePhotoSupported => true;
            public bool IsPickPhotoSupported => true;

            /// <summary>
            /// Directory, Name, PhotoSize and CompressionQuality are ignored: the host's file comes
            /// back as it is, whereas the plugin saves, names and resizes the photo as the options
            /// ask.
            /// </summary>
            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            {
                if (options == null)
                    throw new ArgumentNullException(nameof(options));
                return Task.FromResult(NextFile());
            }

            /// <summary>
            /// The options are ignored here as well, so a picked photo is never resized or
            /// recompressed.
            /// </summary>
            public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null) => Task.FromResult(NextFile());

            // Null when the host gave no photo: the user left the camera or gallery.
            private static MediaFile NextFile()
            {
                var path = Phone.TakeNextPhoto();
                if (path == null)
                    return null;
                path = Path.GetFullPath(path);
                if (!File.Exists(path))
                    throw new FileNotFoundException("The photo given to the phone does not exist.", path);
                return new MediaFile(path, () => File.OpenRead(path));
            }
        }
    }
}
