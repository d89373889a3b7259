// Backend stand-in: the household's receipt photos (the photos of its baskets) for a week, at URLs this server serves.
using BrivoRia.Models;

namespace RenneRio.Stubs.Server;

/// <summary>What ImageService.GetImageAsync posts: the family code (upper case) and the week.</summary>
public class ReceiptImagesRequest
{
    public string FamilyCode { get; set; }
    public int WeekId { get; set; }
}

public static partial class Api
{
    static partial void MapReceiptArea(RouteGroupBuilder api, StandInState S)
    {
        api.MapPost("Basket/Images", async (HttpContext c) =>
        {
            var req = await Read<ReceiptImagesRequest>(c);
            var h = Caller(c);
            SameFamily(h, req.FamilyCode);
            lock (S)
                return Json(S.Baskets.Where(b => b.FamilyCode == h.FamilyCode && b.WeekDef?.Id == req.WeekId)
                    .SelectMany(b => (b.Photos ?? new List<BrivoRia.Models.File>()).Select(p => new BrivoRia.Models.File
                    {
                        Id = p.Id,
                        MediaUrl = FileUrl(c, p.MediaUrl),
                        CreatedAt = S.StoredFile(p.MediaUrl)?.CreatedAt ?? b.CreatedAt,
                    })).ToList());
        });
    }
}
