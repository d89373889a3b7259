namespace RenneRio.Helpers.PhotoCrop.Entities
{
    /// <summary>A decoded photo, as the crop helpers hand it over.</summary>
    public class PixelMap
    {
    }

    /// <summary>A region found in a PixelMap, which an IBlobsFilter keeps or drops.</summary>
    public class Blob
    {
    }
}
