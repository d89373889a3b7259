// Backend stand-in: products, shops, barcodes and the photos of survey questions and of a week's products.
using BrivoRia.Models;
using BrivoRia.Models.Responses;
using BrivoRia.Shared.Models;
using BrivoRia.Shared.Models.Requests;

namespace RenneRio.Stubs.Server;

public partial class StandInState
{
    /// <summary>Family code → the panel of the household's last product search (GetProducts answers its "other").</summary>
    public Dictionary<string, int> LastProductSearch { get; } = new();
    /// <summary>Photos of camera questions (Survey/SurveyFiles): project, person and path; no week is sent.</summary>
    public List<ProjectFile> SurveyFiles { get; } = new();
    /// <summary>A week's product photos (ProjectFile).</summary>
    public List<ProjectFile> ProjectFiles { get; } = new();

    /// <summary>A panel's products; the one without a barcode is its open "other" entry.</summary>
    public IEnumerable<BrivoRia.Models.Product> ProductsOf(int projectId) => Products.Where(p => p.Project?.Id == projectId);
}

public static partial class Api
{
    /// <summary>The letter folding of the app's product search (lower case, then ş→s, ç→c, ö→o, ü→u, i→ı, ğ→g).</summary>
    static string Fold(string s) => s.ToLowerInvariant().Replace('ş', 's').Replace('ç', 'c').Replace('ö', 'o').Replace('ü', 'u').Replace('i', 'ı').Replace('ğ', 'g');

    static SearchProduct Found(BrivoRia.Models.Product p) =>
        new() { Id = int.TryParse(p.Code, out var code) ? code : 0, ResultDesc = p.Description, IsCustomEntry = string.IsNullOrEmpty(p.Barcode) };

    static IEnumerable<Shop> ShopsOf(StandInState S, IEnumerable<int> projectIds) =>
        S.Shops.Where(s => s.IsActive && (s.Project == null || projectIds.Contains(s.Project.Id))).OrderBy(s => s.Order);

    /// <summary>Refuses paths that are not files this household uploaded.</summary>
    static void CheckFiles(StandInState S, Household h, IEnumerable<string> paths)
    {
        var unknown = paths.Where(p => S.StoredFile(p)?.FamilyCode != h.FamilyCode).ToList();
        if (unknown.Count > 0) throw new Refusal(400, "Not a file uploaded by this household: " + string.Join(", ", unknown));
    }

    static partial void MapProductArea(RouteGroupBuilder api, StandInState S)
    {
        // The panel's products whose folded description holds every folded word of the text.
        api.MapPost("Survey/SearchProduct", async (HttpContext c) =>
        {
            var req = await Read<SearchProductRequest>(c);
            var h = Caller(c);
            if (string.IsNullOrWhiteSpace(req.SearchText)) return Text("A search text is required.", 400);
            var words = Fold(req.SearchText).Split(' ', StringSplitOptions.RemoveEmptyEntries);
            lock (S)
            {
                var project = HouseholdProject(S, h, req.ProjectId);
                S.LastProductSearch[h.FamilyCode] = project.Id;
                return Json(S.ProductsOf(project.Id).Where(p => p.IsActive && !string.IsNullOrEmpty(p.Barcode)
                    && words.All(w => Fold(p.Description ?? "").Contains(w))).Select(Found).ToList());
            }
        });

        api.MapGet("Survey/GetProducts", (HttpContext c) =>
        {
            var h = Caller(c);
            lock (S)
            {
                if (!S.LastProductSearch.TryGetValue(h.FamilyCode, out var projectId)) return Text("No product search was made yet.", 404);
                var other = S.ProductsOf(projectId).FirstOrDefault(p => string.IsNullOrEmpty(p.Barcode));
                return other == null ? Text($"Project {projectId} has no open product entry.", 404) : Json(Found(other));
            }
        });

        // The shops of the household's panels, the open "other" entry among them.
        api.MapGet("Survey/GetSurveyShops", (HttpContext c) =>
        {
            var h = Caller(c);
            lock (S)
                return Json(ShopsOf(S, h.ProjectIds()).Select(s => new SurveyShops
                { Id = int.TryParse(s.Code, out var code) ? code : 0, ShopName = s.ShopName, IsCustomEntry = s.IsCustomEntry }).ToList());
        });

        // The panel's listed shops; the shop page adds its own "other" entry.
        api.MapGet("Shops/{projectId:int}", (HttpContext c, int projectId) =>
        {
            lock (S)
            {
                var project = HouseholdProject(S, Caller(c), projectId);
                return Json(ShopsOf(S, new[] { project.Id }).Where(s => !s.IsCustomEntry).Select(s => new IndShop
                {
                    PK = s.Id, Code = s.Code, ShopName = s.ShopName, IsActive = s.IsActive, IsCustomEntry = s.IsCustomEntry,
                    Order = s.Order, Project = new Project { Id = project.Id }, CreatedAt = s.CreatedAt,
                }).ToList());
            }
        });

        api.MapPost("ProductQuery", async (HttpContext c) =>
        {
            var req = await Read<FindProductRequest>(c);
            lock (S)
            {
                var project = HouseholdProject(S, Caller(c), req.ProjectId);
                var product = S.ProductsOf(project.Id).FirstOrDefault(p => !string.IsNullOrEmpty(p.Barcode) && p.Barcode == req.Barcode?.Trim());
                return product == null ? Text($"No product with barcode {req.Barcode} in project {project.Id}.", 404) : Json(product);
            }
        });

        api.MapPost("Survey/SurveyFiles", async (HttpContext c) =>
        {
            var req = await Read<SurveyFilesRequest>(c);
            var h = Caller(c);
            lock (S)
            {
                var project = HouseholdProject(S, h, req.ProjectId);
                Member(h, req.PersonCode);
                var paths = (req.SurveyFilesReq ?? new()).Select(f => f.MediaUrl).ToList();
                if (paths.Count == 0) return Json(new SuccessResponse { Code = "400", Message = "No file was given." });
                CheckFiles(S, h, paths);
                foreach (var path in paths)
                    S.SurveyFiles.Add(new ProjectFile { Id = S.NewId(), MediaUrl = path, Project = new Project { Id = project.Id }, PersonCode = req.PersonCode, CreatedAt = DateTime.Now });
                return Json(new SuccessResponse { Code = "200", Message = $"{paths.Count} files were recorded." });
            }
        });

        api.MapPost("ProjectFile", async (HttpContext c) =>
        {
            var files = await Read<List<ProjectFile>>(c);
            var h = Caller(c);
            lock (S)
            {
                if (files.Count == 0) return Text("No file was given.", 400);
                var weeks = files.Select(f =>
                {
                    var project = HouseholdProject(S, h, f.Project?.Id ?? 0);
                    Member(h, f.PersonCode);
                    return WeekOf(S, project, f.Week?.Id);
                }).ToList();
                CheckFiles(S, h, files.Select(f => f.MediaUrl));
                var stored = files.Select((f, i) => new ProjectFile
                {
                    Id = S.NewId(), MediaUrl = f.MediaUrl, Project = new Project { Id = f.Project.Id }, PersonCode = f.PersonCode,
                    Week = Clone(weeks[i].Week), CreatedAt = DateTime.Now,
                }).ToList();
                S.ProjectFiles.AddRange(stored);
                return Json(stored);
            }
        });
    }
}
