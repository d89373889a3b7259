/*
 * Contract for loading an image from a file path into a PixelMap and turning a PixelMap back into
 * an ImageSource.
 */
using RenneRio.Helpers.PhotoCrop.Entities;
using Xamarin.Forms;

namespace RenneRio.Helpers.PhotoCrop
{
    public interface ICropHelperIos
    {
        PixelMap GetPixelMap(string filePath);

        ImageSource LoadImageFromPixelMap(PixelMap pixelMap);
    }
}
