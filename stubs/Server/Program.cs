// Backend stand-in: the panel's master API (/master/) and household API (/api/), served from in-memory state.
using System.Globalization;
using System.Text;
using BrivoRia.Models.Requests;
using BrivoRia.Models.Responses;
using BrivoRia.Shared.Models;
using BrivoRia.Shared.Models.Requests;
using BrivoRia.Shared.Models.Responses;
using Newtonsoft.Json;

namespace RenneRio.Stubs.Server;

/// <summary>
/// Entry point, also usable in process from tests:
///   var app = ServerStandIn.Build(new[] { "--urls", "http://127.0.0.1:0" });   // optional: "--seed", path
///   await app.StartAsync();  var baseUrl = app.Urls.First();                  // e.g. http://127.0.0.1:41234
///   ServerStandIn.State (or app.Services.GetRequiredService&lt;StandInState&gt;()) is the live state;
///   lock it while reading or changing it.
/// </summary>
public static class ServerStandIn
{
    /// <summary>The state of the most recently built server.</summary>
    public static StandInState State { get; private set; }

    public static void Main(string[] args) => Build(args).Run();

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.AddFilter("Microsoft", LogLevel.Warning).AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
        var seed = builder.Configuration["seed"];
        var seedPath = string.IsNullOrEmpty(seed) ? StandInState.DefaultSeedPath(builder.Environment.ContentRootPath) : Path.GetFullPath(seed);
        var state = StandInState.Load(seedPath);
        Console.WriteLine($"Server stand-in: seed {seedPath}: {state.Households.Count} households, {state.Projects.Count} projects, {state.Weeks.Count} weeks.");
        builder.Services.AddSingleton(state);
        State = state;

        var app = builder.Build();
        app.Use(async (c, next) =>
        {
            try { await next(); }
            catch (Refusal r) when (!c.Response.HasStarted)
            {
                c.Response.StatusCode = r.Status;
                c.Response.ContentType = "text/plain; charset=utf-8";
                await c.Response.WriteAsync(r.Message);
            }
        });
        Api.Map(app, state);
        return app;
    }
}

/// <summary>An answer other than 200, with a plain-text reason.</summary>
public class Refusal(int status, string message) : Exception(message)
{
    public int Status { get; } = status;
}

public class FamilyCodeBody
{
    public string FamilyCode { get; set; }
}

public static partial class Api
{
    public static readonly JsonSerializerSettings JsonSettings = new() { ReferenceLoopHandling = ReferenceLoopHandling.Ignore };
    public static T Clone<T>(T o) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(o, JsonSettings), JsonSettings);

    static readonly string[] Statuses = { "normal", "demo", "maintenance" };

    static IResult Json(object o) => Results.Text(JsonConvert.SerializeObject(o, JsonSettings), "application/json", Encoding.UTF8);
    static IResult Text(string s, int status = 200) => Results.Text(s, "text/plain", Encoding.UTF8, status);

    static async Task<T> Read<T>(HttpContext c, bool optional = false) where T : class, new()
    {
        var text = await new StreamReader(c.Request.Body, Encoding.UTF8).ReadToEndAsync();
        T value;
        try { value = string.IsNullOrWhiteSpace(text) ? null : JsonConvert.DeserializeObject<T>(text, JsonSettings); }
        catch (JsonException e) { throw new Refusal(400, "The body is not valid JSON: " + e.Message); }
        return value ?? (optional ? new T() : throw new Refusal(400, $"A JSON {typeof(T).Name} body is required."));
    }

    static Household Caller(HttpContext c) => (Household)c.Items[nameof(Household)];
    static Person Member(Household h, string code) =>
        h.Person(code?.Trim()) ?? throw new Refusal(403, $"'{code}' is not a member of household {h.FamilyCode}.");
    static bool IsPin(string pin) => pin != null && pin.Length is >= 4 and <= 8 && pin.All(char.IsAsciiDigit);
    static string ApiUrl(HttpContext c) => $"{c.Request.Scheme}://{c.Request.Host}{c.Request.PathBase}/api/";

    public static void Map(WebApplication app, StandInState S)
    {
        // ---------- master API: no token needed ----------
        var master = app.MapGroup("/master");
        IResult Status() { lock (S) return Text(S.AppStatus); }
        master.MapGet("GetLiveAppStatus", Status);
        app.MapGet("/api/GetLiveAppStatus", Status);

        // Test hook: POST /admin/status with a plain-text body "normal", "demo" or "maintenance"
        // (e.g. curl -d demo http://127.0.0.1:5080/admin/status) sets the app status; answers the new status.
        app.MapPost("/admin/status", async (HttpContext c) =>
        {
            var status = (await new StreamReader(c.Request.Body).ReadToEndAsync()).Trim().Trim('"').ToLowerInvariant();
            if (!Statuses.Contains(status)) return Text("The status must be normal, demo or maintenance.", 400);
            lock (S) S.AppStatus = status;
            return Text(status);
        });

        master.MapGet("version/{os}", (string os) =>
        {
            lock (S) return S.StoreVersions.TryGetValue(os, out var v) ? Text(v) : Text($"No store version for '{os}'.", 404);
        });

        master.MapPost("Login", async (HttpContext c) =>
        {
            var req = await Read<LoginRequest>(c);
            lock (S)
            {
                var h = S.ByFamily(req.FamilyCode);
                if (h == null || !h.LoginCreated || h.Pin != req.Password) return Text("Wrong household code or PIN.", 401);
                return Json(LoginAnswer(c, S, h, S.IssueToken(h)));
            }
        });

        master.MapPost("Register", async (HttpContext c) =>
        {
            var req = await Read<MasterRegisterRequest>(c);
            if (string.IsNullOrWhiteSpace(req.Name) || string.IsNullOrWhiteSpace(req.Surname)) return Text("Name and surname are required.", 400);
            if (!IsPin(req.Password)) return Text("The PIN must have 4 to 8 digits.", 400);
            lock (S)
            {
                var t = S.NewHousehold;
                var code = (S.Households.Select(x => long.TryParse(x.FamilyCode, out var n) ? n : 0).DefaultIfEmpty(100000).Max() + 1)
                    .ToString(CultureInfo.InvariantCulture);
                var h = new Household
                {
                    FamilyCode = code, FamilyName = req.Surname.Trim(), Pin = req.Password, LoginCreated = false,
                    UsersShouldAcceptTerms = t.UsersShouldAcceptTerms, AcceptedTerms = t.AcceptedTerms, TermsText = t.TermsText,
                    WorksOffline = t.WorksOffline, Switches = Clone(t.Switches ?? new()), HelpEmail = t.HelpEmail, HelpPhone = t.HelpPhone,
                    GiftSystemURL = t.GiftSystemURL,
                    Persons = { new Person { Code = code + "01", FirstName = req.Name.Trim(), LastName = req.Surname.Trim(),
                                             Projects = t.Persons.FirstOrDefault()?.Projects.ToList() ?? new() } },
                };
                S.Households.Add(h);
                return Json(LoginAnswer(c, S, h, S.IssueToken(h)));
            }
        });

        master.MapPost("User/SendCode", async (HttpContext c) =>
        {
            var req = await Read<SendCodeRequest>(c);
            lock (S)
            {
                if (string.IsNullOrWhiteSpace(req.Email)) return Text("Please give an e-mail address.");
                var h = S.ByEmail(req.Email);
                if (h == null) return Text("No household has this e-mail address.");
                var code = System.Security.Cryptography.RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6");
                S.ResetCodes.Add(new ResetCode { Email = h.Email, Code = code, CreatedAt = DateTime.Now });
                var mail = $"MAIL to {h.Email}: reset code {code}";
                S.Outbox.Add(mail);
                Console.WriteLine(mail);
                return Json(true);
            }
        });

        master.MapPost("User/ResetPassword", async (HttpContext c) =>
        {
            var req = await Read<ResetPassRequest>(c);
            lock (S)
            {
                var entry = S.ResetCodes.LastOrDefault(r => !r.Used && r.Code == req.Code?.Trim()
                    && string.Equals(r.Email, req.Email?.Trim(), StringComparison.OrdinalIgnoreCase));
                var h = entry == null ? null : S.ByEmail(entry.Email);
                if (h == null) return Text("The code is not valid for this e-mail address.");
                if (req.NewPassword != req.NewPasswordAgain) return Text("The two PINs do not match.");
                if (!IsPin(req.NewPassword)) return Text("The PIN must have 4 to 8 digits.");
                entry.Used = true;
                h.Pin = req.NewPassword;
                return Json(true);
            }
        });

        // ---------- household API: every call needs a token this server issued ----------
        var api = app.MapGroup("/api");
        api.AddEndpointFilter(async (ctx, next) =>
        {
            var header = ctx.HttpContext.Request.Headers.Authorization.ToString();
            var token = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header[7..].Trim() : "";
            Household h;
            lock (S) h = S.ByToken(token);
            if (h == null) return Text("Missing or unknown token.", 401);
            ctx.HttpContext.Items[nameof(Household)] = h;
            ctx.HttpContext.Items["token"] = token;
            return await next(ctx);
        });

        api.MapGet("GetUserData", (HttpContext c) => { lock (S) return Json(UserData(c, S, Caller(c))); });
        api.MapGet("Projects", () => { lock (S) return Json(S.Projects); });
        api.MapGet("Languages", () => { lock (S) return Json(S.Languages); });

        api.MapPost("Login/Register", async (HttpContext c) =>
        {
            var req = await Read<RegisterRequest>(c);
            var h = Caller(c);
            lock (S)
            {
                if (req.FamilyCode?.Trim() != h.FamilyCode) throw new Refusal(403, "The family code is not the one of this sign-in.");
                var p = Member(h, req.IndCode);
                if (req.Password != h.Pin) throw new Refusal(400, "The PIN is not the one given at registration.");
                if (!string.IsNullOrWhiteSpace(req.Name)) p.FirstName = req.Name.Trim();
                if (!string.IsNullOrWhiteSpace(req.LastName)) p.LastName = req.LastName.Trim();
                h.LoginCreated = true;
                return Json(UserData(c, S, h));
            }
        });

        api.MapPost("AcceptTerms", async (HttpContext c) =>
        {
            var req = await Read<FamilyCodeBody>(c, optional: true);
            var h = Caller(c);
            if (!string.IsNullOrEmpty(req.FamilyCode) && req.FamilyCode.Trim() != h.FamilyCode)
                throw new Refusal(403, "The family code is not the one of this sign-in.");
            lock (S) h.AcceptedTerms = true;
            return Json(true);
        });

        api.MapPost("Vacation", async (HttpContext c) =>
        {
            var req = await Read<VacationRequest>(c);
            lock (S) Caller(c).OnVacation = req.OnVacation;
            return Json(true);
        });

        api.MapPost("Message", async (HttpContext c) =>
        {
            var req = await Read<MessageRequest>(c);
            var h = Caller(c);
            lock (S)
            {
                if (h.Person(req.PersonCode) == null)
                    return Json(new MessageResponse { Code = "404", Message = $"'{req.PersonCode}' is not a member of this household." });
                if (string.IsNullOrWhiteSpace(req.ComplaintInformation) || req.ComplaintInformation.Length > 250)
                    return Json(new MessageResponse { Code = "400", Message = "The message must have 1 to 250 characters." });
                S.Messages.Add(new Message
                {
                    Id = S.NewId(), PersonCode = req.PersonCode, ComplaintInformation = req.ComplaintInformation,
                    CreatedAt = DateTime.Now, IpAddress = c.Connection.RemoteIpAddress?.ToString(),
                });
                return Json(new MessageResponse { Code = "200", Message = "The message was stored." });
            }
        });

        // Both answer the household's points by label (negative = deduction) from its data.
        IResult Scores(HttpContext c)
        {
            var h = Caller(c);
            var asked = c.Request.Query["familyCode"].ToString().Trim();
            if (asked.Length > 0 && asked != h.FamilyCode) throw new Refusal(403, "Scores are only given for the signed-in household.");
            lock (S) return Json(new Dictionary<string, int>(h.Scores));
        }
        api.MapGet("ScoresForFamily/ScoreTotal", Scores);
        api.MapGet("ScoresForFamily", Scores);

        // ---------- weeks and answers ----------
        api.MapPost("ProjectWeeksForUser", async (HttpContext c) =>
        {
            var req = await Read<ProjectUserWeekRequest>(c);
            var h = Caller(c);
            lock (S)
            {
                var project = HouseholdProject(S, h, req.ProjectId);
                Member(h, req.PersonCode);
                return Json(S.Weeks.Where(w => w.ProjectId == project.Id).OrderBy(w => w.Week.StartDay).Select(w =>
                {
                    var (answered, consumed) = S.WeekState(req.PersonCode, project.Id, w.Week.Id);
                    return new ProjectUserWeekResponse { Week = w.Week, AnsweredForConsumption = answered, ConsumedAnyGoods = consumed };
                }).ToList());
            }
        });

        api.MapPost("AddProjectWeekAnswer", async (HttpContext c) =>
        {
            var req = await Read<ProjectUserWeekAddAnswerRequest>(c);
            var h = Caller(c);
            lock (S)
            {
                var week = S.Week(req.WeekId) ?? throw new Refusal(404, $"No week {req.WeekId}.");
                HouseholdProject(S, h, week.ProjectId);
                Member(h, req.PersonCode);
                S.WeekAnswers.RemoveAll(a => a.PersonCode == req.PersonCode && a.WeekId == week.Week.Id);
                S.WeekAnswers.Add(new PersonWeekAnswer
                {
                    PersonCode = req.PersonCode, ProjectId = week.ProjectId, WeekId = week.Week.Id,
                    ConsumedAnyGoods = req.Answer, CreatedAt = DateTime.Now,
                });
                return Json(true);
            }
        });

        api.MapPost("Ramadan/GetUserRamadanQuestions", async (HttpContext c) =>
        {
            var req = await Read<RamadanRequestPerson>(c);
            lock (S)
            {
                Member(Caller(c), req.PersonCode);
                var today = S.RamadanToday ?? StandInState.Today;
                var last = S.RamadanAnswers.Where(a => a.PersonCode == req.PersonCode).Select(a => a.RamadanDate.Date)
                    .DefaultIfEmpty(DayBeforeRamadan(today)).Max();
                return Json(new RamadanResponse { Today = today, LastAnsweredDate = last });
            }
        });

        api.MapPost("Ramadan", async (HttpContext c) =>
        {
            var req = await Read<RamadanRequest>(c);
            var h = Caller(c);
            lock (S)
            {
                var answers = req.RamadanAnswers ?? new();
                foreach (var a in answers) Member(h, a.PersonCode);
                foreach (var a in answers)
                {
                    var day = DateTime.SpecifyKind(a.RamadanDate.Date, DateTimeKind.Unspecified);
                    S.RamadanAnswers.RemoveAll(x => x.PersonCode == a.PersonCode && x.RamadanDate.Date == day);
                    S.RamadanAnswers.Add(new RamadanAnswer { Id = S.NewId(), Code = a.Code, PersonCode = a.PersonCode, RamadanDate = day });
                }
                return Json(true);
            }
        });

        api.MapPost("DailyProjectAnswer", async (HttpContext c) =>
        {
            var req = await Read<DailyProjectRequest>(c);
            var h = Caller(c);
            lock (S)
            {
                var rows = (req.DailyProjectAnswers ?? new()).Select(a =>
                {
                    Member(h, a.PersonCode);
                    var project = HouseholdProject(S, h, a.Project?.Id ?? 0);
                    var week = WeekOf(S, project, a.Week?.Id);
                    var day = DateTime.SpecifyKind(a.DailyDate.Date, DateTimeKind.Unspecified);
                    if (day < week.Week.StartDay.Date || day > week.Week.EndDay.Date) throw new Refusal(400, $"{day:yyyy-MM-dd} is not in week {week.Week.Id}.");
                    return new DailyProjectAnswer
                    {
                        Code = a.Code, PersonCode = a.PersonCode, DailyDate = day, SYNC = a.SYNC,
                        Project = new Project { Id = project.Id, Name = project.Name, ConsumptionType = project.ConsumptionType },
                        Week = Clone(week.Week), CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow,
                    };
                }).ToList();
                foreach (var r in rows)
                {
                    S.DailyAnswers.RemoveAll(x => x.PersonCode == r.PersonCode && x.Week.Id == r.Week.Id && x.DailyDate == r.DailyDate);
                    r.Id = S.NewId();
                    S.DailyAnswers.Add(r);
                }
                return Text("Ok");
            }
        });

        // For DailyProjectAnswerService.ControlForSurveyWelcome: true when every day of the week up
        // to today (and within the week) has a stored daily answer.
        api.MapGet("DailyProjectAnswer/Control", (HttpContext c) =>
        {
            lock (S)
            {
                var (person, project, week) = DailyQuery(c, S);
                var days = S.DailyFor(person, project.Id, week.Id).Select(a => a.DailyDate.Date).ToHashSet();
                var last = StandInState.Today < week.EndDay.Date ? StandInState.Today : week.EndDay.Date;
                for (var d = week.StartDay.Date; d <= last; d = d.AddDays(1))
                    if (!days.Contains(d)) return Json(false);
                return Json(true);
            }
        });

        // For DailyProjectAnswerService.GetDateData: server today, last answered day (the week's first
        // day with IsFirstDay=true when nothing is answered yet).
        api.MapGet("DailyProjectAnswer/DateData", (HttpContext c) =>
        {
            lock (S)
            {
                var (person, project, week) = DailyQuery(c, S);
                var answers = S.DailyFor(person, project.Id, week.Id);
                return Json(new DailyProjectAnswerResponse
                {
                    Today = StandInState.Today,
                    LastDate = answers.Count == 0 ? week.StartDay.Date : answers.Max(a => a.DailyDate.Date),
                    IsFirstDay = answers.Count == 0,
                });
            }
        });

        api.MapPost("AnsweredSurveysByUser", async (HttpContext c) =>
        {
            var req = await Read<AnsweredSurveysRequest>(c);
            lock (S)
            {
                Member(Caller(c), req.PersonCode);
                return Json(S.Surveys.Where(s => s.PersonCode == req.PersonCode && s.Project?.Id == req.ProjectId && s.Week?.Id == req.WeekId)
                    .OrderByDescending(s => s.Id).ToList());
            }
        });

        api.MapPost("AnswerListBySurvey", async (HttpContext c) =>
        {
            var req = await Read<AnswersBySurveyRequest>(c);
            var h = Caller(c);
            lock (S)
            {
                var stored = S.Surveys.FirstOrDefault(s => s.Id == req.SurveyId && s.Project?.Id == req.ProjectId && h.Person(s.PersonCode) != null)
                             ?? throw new Refusal(404, $"No survey {req.SurveyId} of project {req.ProjectId} in this household.");
                var survey = Clone(stored);
                survey.Project = Clone(S.Project(req.ProjectId));
                foreach (var a in survey.Answers)
                    a.Question = survey.Project.Questions.FirstOrDefault(q => q.Id == a.Question?.Id) ?? a.Question;
                return Json(new List<Survey> { survey });
            }
        });

        api.MapGet("DeleteSurvey/{id:int}", (HttpContext c, int id) =>
        {
            var h = Caller(c);
            lock (S)
            {
                var removed = S.Surveys.RemoveAll(s => s.Id == id && h.Person(s.PersonCode) != null);
                return removed == 0 ? Text($"No survey {id} in this household.", 404) : Json(true);
            }
        });

        api.MapPost("Survey", async (HttpContext c) =>
        {
            var survey = await Read<Survey>(c);
            var h = Caller(c);
            lock (S)
            {
                Member(h, survey.PersonCode);
                var project = HouseholdProject(S, h, survey.Project?.Id ?? 0);
                var week = WeekOf(S, project, survey.Week?.Id);
                survey.Id = S.NewId();
                survey.CreatedAt = DateTime.Now;
                survey.Week = Clone(week.Week);
                survey.Answers ??= new();
                SplitBasket(survey, project);
                foreach (var a in survey.Answers) a.Id = S.NewId();
                S.Surveys.Add(survey);
                return Json(survey);
            }
        });

        // The areas' endpoints, each in its own file.
        MapFiles(app, api, S);
        MapSurveyArea(api, S);
        MapProductArea(api, S);
        MapBasketSurveyArea(api, S);
        MapDiaryArea(api, S);
        MapReceiptArea(api, S);
    }

    static partial void MapFiles(WebApplication app, RouteGroupBuilder api, StandInState S);  // FilesApi.cs
    static partial void MapSurveyArea(RouteGroupBuilder api, StandInState S);        // SurveyApi.cs
    static partial void MapProductArea(RouteGroupBuilder api, StandInState S);       // ProductApi.cs
    static partial void MapBasketSurveyArea(RouteGroupBuilder api, StandInState S);  // BasketSurveyApi.cs
    static partial void MapDiaryArea(RouteGroupBuilder api, StandInState S);         // DiaryApi.cs
    static partial void MapReceiptArea(RouteGroupBuilder api, StandInState S);       // ReceiptApi.cs

    static Project HouseholdProject(StandInState S, Household h, int projectId)
    {
        var project = S.Project(projectId) ?? throw new Refusal(404, $"No project {projectId}.");
        if (!h.ProjectIds().Contains(projectId)) throw new Refusal(403, $"Household {h.FamilyCode} does not take part in project {projectId}.");
        return project;
    }

    /// <summary>The week of the project with this id; refused when there is none.</summary>
    static ProjectWeekRow WeekOf(StandInState S, Project project, int? weekId)
    {
        var week = S.Week(weekId ?? 0);
        if (week == null || week.ProjectId != project.Id) throw new Refusal(400, $"Week {weekId} is not a week of project {project.Id}.");
        return week;
    }

    static (string Person, Project Project, Week Week) DailyQuery(HttpContext c, StandInState S)
    {
        var q = c.Request.Query;
        var h = Caller(c);
        var person = Member(h, q["personCode"]).Code;
        var project = HouseholdProject(S, h, int.TryParse(q["projectId"], out var p) ? p : 0);
        var week = WeekOf(S, project, int.TryParse(q["weekId"], out var w) ? w : null);
        return (person, project, week.Week);
    }

    /// <summary>The day before the start of the latest Ramadan (Hijri month 9) that began on or before today.</summary>
    static DateTime DayBeforeRamadan(DateTime today)
    {
        var hijri = new UmAlQuraCalendar();
        int year = hijri.GetYear(today);
        if (hijri.GetMonth(today) < 9) year--;
        return DateTime.SpecifyKind(new DateTime(year, 9, 1, hijri).AddDays(-1), DateTimeKind.Unspecified);
    }

    static MasterLoginResponse LoginAnswer(HttpContext c, StandInState S, Household h, string token)
    {
        var first = h.Persons.FirstOrDefault() ?? new Person();
        var sw = h.Switches ?? new FeatureSwitches();
        return new MasterLoginResponse
        {
            Token = token, FamilyCode = h.FamilyCode, IndividualCode = first.Code, FirstName = first.FirstName, LastName = first.LastName,
            ServerUrl = ApiUrl(c), ServerTime = DateTime.UtcNow + S.ClockSkew, OnVacation = h.OnVacation,
            IsLanguage = sw.IsLanguage, IsSuggestHolds = sw.IsSuggestHolds, IsVacation = sw.IsVacation, IsSendComplaint = sw.IsSendComplaint,
            IsHouseInfo = sw.IsHouseInfo, IsEmailHelp = sw.IsEmailHelp, IsPhoneHelp = sw.IsPhoneHelp, IsActiveLabel = sw.IsActiveLabel,
            IsGiftSystem = sw.IsGiftSystem, HelpEmail = h.HelpEmail, HelpPhone = h.HelpPhone,
        };
    }

    static LoginValidationResponse UserData(HttpContext c, StandInState S, Household h)
    {
        var projects = h.ProjectIds().Select(S.Project).Where(p => p != null).ToList();
        return new LoginValidationResponse
        {
            Token = c.Items["token"] as string,
            FamilyCode = h.FamilyCode,
            FamilyName = h.FamilyName,
            PersonCodes = h.Persons.ToDictionary(p => p.Code, p => p.Name),
            PersonProjects = projects.Select(p => new FamProjects
            {
                Project = p,
                FamInfos = h.Persons.Where(x => x.Projects.Contains(p.Id)).ToDictionary(x => x.Code, x => x.Name),
            }).ToList(),
            Projects = projects,
            ServerTime = DateTime.UtcNow,
            HelpPhoneNumber = h.HelpPhone,
            UsersShouldAcceptTerms = h.UsersShouldAcceptTerms,
            TermsText = h.TermsText,
            AcceptedTerms = h.AcceptedTerms,
            OnVacation = h.OnVacation,
            GiftSystemURL = h.GiftSystemURL,
            WorksOffline = h.WorksOffline,
        };
    }
}
