/*
 * Contract for supplying a camera overlay, which is returned untyped as an object.
 */
using Xamarin.Forms;

namespace RenneRio.Helpers
{
    public interface IOverlayCamera
    {
        object GetCameraOverlay();
    }
}
