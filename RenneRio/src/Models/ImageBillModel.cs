/*
 * Holds an image's media URL, creation time and week name, all as optional strings.
 */
namespace RenneRio.Models
{
    public class ImageBillModel
    {
        public string? MediaUrl { set; get; }
        public string? CreatedAt { set; get; }
        public string? WeekName { get; set; }
    }
}
