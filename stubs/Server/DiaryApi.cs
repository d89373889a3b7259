// Backend stand-in: the shopping diary (household weeks, week answers, baskets with their lines and photos, shops, products).
using BrivoRia.Models;
using BrivoRia.Shared.Models;
using BrivoRia.Shared.Models.Requests;
using BrivoRia.Shared.Models.Responses;

namespace RenneRio.Stubs.Server;

public partial class StandInState
{
    /// <summary>The households' baskets: FamilyCode, WeekDef, Shop (none for a photo basket), ShoppingDate, Bills, Photos.</summary>
    public List<Basket> Baskets { get; } = new();
    /// <summary>"No purchases this week" (or yes) given for a whole household by AddProjectFamilyWeekAnswer.</summary>
    public List<FamilyWeekAnswer> FamilyWeekAnswers { get; } = new();

    /// <summary>Answered: a basket or a week answer is stored; consumed: a basket, else the week answer says so; and the basket count.</summary>
    public (bool Answered, bool Consumed, int Baskets) FamilyWeekState(string familyCode, int weekId)
    {
        int baskets = Baskets.Count(b => b.FamilyCode == familyCode && b.WeekDef?.Id == weekId);
        var answer = FamilyWeekAnswers.LastOrDefault(a => a.FamilyCode == familyCode && a.Week?.Id == weekId);
        return (baskets > 0 || answer != null, baskets > 0 || (answer?.ConsumedAnyGoods ?? false), baskets);
    }
}

public static partial class Api
{
    static void SameFamily(Household h, string familyCode)
    {
        if (!string.IsNullOrEmpty(familyCode) && familyCode.Trim() != h.FamilyCode)
            throw new Refusal(403, "The family code is not the one of this sign-in.");
    }

    /// <summary>The basket as stored: the caller's household, the server's week and shop; refused when the week or shop is not the household's.</summary>
    static Basket StoredBasket(StandInState S, Household h, Basket basket)
    {
        var week = S.Week(basket.WeekDef?.Id ?? 0) ?? throw new Refusal(404, $"No week {basket.WeekDef?.Id}.");
        if (!HouseholdProject(S, h, week.ProjectId).IsShoppingDiary) throw new Refusal(400, $"Project {week.ProjectId} is not a shopping diary.");
        if (basket.Shop != null)
        {
            basket.Shop = S.Shops.FirstOrDefault(s => s.Id == basket.Shop.Id) ?? throw new Refusal(400, $"No shop {basket.Shop.Id}.");
            if (basket.ShoppingDate.Date < week.Week.StartDay.Date || basket.ShoppingDate.Date > week.Week.EndDay.Date)
                throw new Refusal(400, $"{basket.ShoppingDate:yyyy-MM-dd} is not in week {week.Week.Id}.");
        }
        if (basket.BillCount == 0 && (basket.Photos?.Count ?? 0) == 0) throw new Refusal(400, "A basket needs lines or photos.");
        basket.FamilyCode = h.FamilyCode;
        basket.WeekDef = Clone(week.Week);
        basket.UpdatedAt = DateTime.Now;
        return basket;
    }

    static partial void MapDiaryArea(RouteGroupBuilder api, StandInState S)
    {
        api.MapPost("ProjectWeeksForFamily", async (HttpContext c) =>
        {
            var req = await Read<ProjectFamilyWeekRequest>(c);
            var h = Caller(c);
            SameFamily(h, req.FamilyCode);
            lock (S)
            {
                var project = HouseholdProject(S, h, req.ProjectId);
                return Json(S.Weeks.Where(w => w.ProjectId == project.Id).OrderBy(w => w.Week.StartDay).Select(w =>
                {
                    var (answered, consumed, baskets) = S.FamilyWeekState(h.FamilyCode, w.Week.Id);
                    return new ProjectFamilyWeekResponse { Week = w.Week, AnsweredForConsumption = answered, ConsumedAnyGoods = consumed, BasketCount = baskets };
                }).ToList());
            }
        });

        api.MapPost("AddProjectFamilyWeekAnswer", async (HttpContext c) =>
        {
            var req = await Read<ProjectFamilyWeekAddAnswerRequest>(c);
            var h = Caller(c);
            SameFamily(h, req.FamilyCode);
            lock (S)
            {
                var week = S.Week(req.WeekId) ?? throw new Refusal(404, $"No week {req.WeekId}.");
                HouseholdProject(S, h, week.ProjectId);
                S.FamilyWeekAnswers.RemoveAll(a => a.FamilyCode == h.FamilyCode && a.Week?.Id == week.Week.Id);
                S.FamilyWeekAnswers.Add(new FamilyWeekAnswer
                {
                    Id = S.NewId(), ProjectId = week.ProjectId, Week = Clone(week.Week), WeekCode = week.Week.Id,
                    FamilyCode = h.FamilyCode, PersonCode = req.PersonCode, ConsumedAnyGoods = req.Answer,
                });
                return Json(true);
            }
        });

        api.MapPost("Basket", async (HttpContext c) =>
        {
            var basket = await Read<Basket>(c);
            var h = Caller(c);
            lock (S)
            {
                StoredBasket(S, h, basket);
                basket.Id = S.NewId();
                basket.CreatedAt = DateTime.Now;
                S.Baskets.Add(basket);
                return Json(basket);
            }
        });

        api.MapPost("Basket/Update", async (HttpContext c) =>
        {
            var basket = await Read<Basket>(c);
            var h = Caller(c);
            lock (S)
            {
                var i = S.Baskets.FindIndex(b => b.Id == basket.Id && b.FamilyCode == h.FamilyCode);
                if (i < 0) throw new Refusal(404, $"No basket {basket.Id} in this household.");
                basket.CreatedAt = S.Baskets[i].CreatedAt;
                S.Baskets[i] = StoredBasket(S, h, basket);
                return Json(basket);
            }
        });

        api.MapPost("Basket/FamilyBaskets", async (HttpContext c) =>
        {
            var req = await Read<FamilyBasketRequest>(c);
            var h = Caller(c);
            lock (S)
                return Json(S.Baskets.Where(b => b.FamilyCode == h.FamilyCode && b.WeekDef.Id == req.WeekReq?.Id)
                    .OrderBy(b => b.ShoppingDate).ThenBy(b => b.Id).ToList());
        });

        // The shops of the household's panels (a shop without a project serves every panel).
        api.MapGet("Shops", (HttpContext c) =>
        {
            var ids = Caller(c).ProjectIds();
            lock (S) return Json(S.Shops.Where(s => s.Project == null || ids.Contains(s.Project.Id)).ToList());
        });

        // The product of a barcode; 404 for an unknown one.
        api.MapGet("Products/{code}", (string code) =>
        {
            lock (S)
            {
                var product = S.Products.FirstOrDefault(p => p.Barcode == code.Trim());
                return product == null ? Text($"No product with barcode {code}.", 404) : Json(product);
            }
        });
    }
}
