// The phone's stand-in for the camera view under CustomCameraPage (the platform renderer): each
// `photo PATH` while the page is on top is one shot, and `back` ends the shooting.
using System.IO;
using RenneRio.Views.Diary;
using Xamarin.Forms;

namespace Host
{
    public sealed partial class Phone
    {
        /// <summary>The phone's camera folder, where CustomCameraPage writes the stitched receipt.</summary>
        public const string CameraFolder = "/storage/emulated/0/DCIM/Camera";

        /// <summary>One shot: the page is laid out at the screen's size (the overlay's crop is read
        /// from the layout), then the shot's path is handed over as the renderer does.</summary>
        static void Shoot(CustomCameraPage camera, string path)
        {
            var screen = Device.Info.ScaledScreenSize;
            camera.Layout(new Rectangle(0, 0, screen.Width, screen.Height));
            Directory.CreateDirectory(CameraFolder);
            camera.UrlPath = Path.GetFullPath(path);
        }
    }
}
