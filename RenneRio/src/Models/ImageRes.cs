/*
 * Wraps a single optional image source string.
 */
namespace RenneRio.Models
{
    public class ImageRes
    {
        public string? Source { set; get; }
    }
}
