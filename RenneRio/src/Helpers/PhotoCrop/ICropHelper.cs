/*
 * Contract for loading an image from a stream or a file path into a PixelMap and turning a
 * PixelMap back into an ImageSource.
 */
using RenneRio.Helpers.PhotoCrop.Entities;
using System.IO;
using Xamarin.Forms;

namespace RenneRio.Helpers.PhotoCrop
{
    public interface ICropHelper
    {
        PixelMap GetPixelMap(Stream stream = null, string filePath = null);

        ImageSource LoadImageFromPixelMap(PixelMap pixelMap);
    }
}
