namespace RenneRio.Helpers.PhotoCrop.Entities
{
    /// <summary>One pixel's ARGB bytes.</summary>
    public struct Pixel
    {
        public byte A, R, G, B;
    }

    /// <summary>A decoded photo: Map[y][x] holds the pixel in row y, column x.</summary>
    public class PixelMap
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public Pixel[][] Map { get; set; }

        public Pixel this[int x, int y]
        {
            get => Map[y][x];
            set => Map[y][x] = value;
        }
    }

    /// <summary>A region found in a PixelMap, which an IBlobsFilter keeps or drops.</summary>
    public class Blob
    {
    }
}
