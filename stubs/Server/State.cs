// Backend stand-in: the server's in-memory state, and how it is built from the seed file.
using System.Globalization;
using System.Security.Cryptography;
using Product = BrivoRia.Models.Product;
using Shop = BrivoRia.Models.Shop;
using BrivoRia.Shared.Models;
using Newtonsoft.Json;

namespace RenneRio.Stubs.Server;

/// <summary>The nine per-household feature switches that Login hands to the app.</summary>
public class FeatureSwitches
{
    public bool IsLanguage { get; set; }
    public bool IsSuggestHolds { get; set; }
    public bool IsVacation { get; set; }
    public bool IsSendComplaint { get; set; }
    public bool IsHouseInfo { get; set; }
    public bool IsEmailHelp { get; set; }
    public bool IsPhoneHelp { get; set; }
    public bool IsActiveLabel { get; set; }
    public bool IsGiftSystem { get; set; }
}

/// <summary>A household member; Projects are the ids of the panels the person takes part in.</summary>
public class Person
{
    public string Code { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public List<int> Projects { get; set; } = new();
    [JsonIgnore] public string Name => $"{FirstName} {LastName}".Trim();
}

/// <summary>A household (one login): read from the seed, changed by the endpoints.</summary>
public class Household
{
    public string FamilyCode { get; set; }
    public string FamilyName { get; set; }
    public string Pin { get; set; }
    public string Email { get; set; }
    /// <summary>False between master Register and api/Login/Register; Login refuses it until then.</summary>
    public bool LoginCreated { get; set; } = true;
    public bool UsersShouldAcceptTerms { get; set; }
    public bool AcceptedTerms { get; set; }
    public string TermsText { get; set; }
    public bool OnVacation { get; set; }
    public bool WorksOffline { get; set; }
    public FeatureSwitches Switches { get; set; } = new();
    public string HelpEmail { get; set; }
    public string HelpPhone { get; set; }
    public string GiftSystemURL { get; set; }
    /// <summary>Points by display label (negative = deduction), as the score pages show them.</summary>
    public Dictionary<string, int> Scores { get; set; } = new();
    public List<Person> Persons { get; set; } = new();

    public Person Person(string code) => Persons.FirstOrDefault(p => p.Code == code);
    public List<int> ProjectIds() => Persons.SelectMany(p => p.Projects).Distinct().OrderBy(i => i).ToList();
}

/// <summary>A project week; the week ids are unique over all projects.</summary>
public class ProjectWeekRow
{
    public int ProjectId { get; set; }
    public Week Week { get; set; }
}

/// <summary>"Answered for this week" sent by AddProjectWeekAnswer (Answer=false: nothing consumed).</summary>
public class PersonWeekAnswer
{
    public string PersonCode { get; set; }
    public int ProjectId { get; set; }
    public int WeekId { get; set; }
    public bool ConsumedAnyGoods { get; set; }
    public DateTime CreatedAt { get; set; }
}

/// <summary>A one-time PIN reset code sent by User/SendCode.</summary>
public class ResetCode
{
    public string Email { get; set; }
    public string Code { get; set; }
    public bool Used { get; set; }
    public DateTime CreatedAt { get; set; }
}

/// <summary>The whole state. Endpoints lock on the instance; tests may do the same.</summary>
public partial class StandInState
{
    public string AppStatus { get; set; } = "normal";
    /// <summary>How far this server's clock is off from true UTC (zero unless a test sets it).</summary>
    public TimeSpan ClockSkew { get; set; }
    /// <summary>The day the Ramadan questions are asked for (the real day unless a test sets it).</summary>
    public DateTime? RamadanToday { get; set; }
    public Dictionary<string, string> StoreVersions { get; set; } = new(StringComparer.OrdinalIgnoreCase);
    public List<Language> Languages { get; set; } = new();
    public List<Project> Projects { get; set; } = new();
    public List<ProjectWeekRow> Weeks { get; set; } = new();
    public List<Household> Households { get; set; } = new();
    /// <summary>Switches, contacts, terms and the first person's projects for a registered household.</summary>
    public Household NewHousehold { get; set; } = new();
    /// <summary>Products with their barcodes; Project.Id is the panel a product belongs to.</summary>
    public List<Product> Products { get; set; } = new();
    /// <summary>Shops; Project.Id is the panel a shop belongs to (none: every panel).</summary>
    public List<Shop> Shops { get; set; } = new();

    /// <summary>Issued token → family code.</summary>
    public Dictionary<string, string> Tokens { get; } = new();
    public List<Survey> Surveys { get; } = new();
    public List<PersonWeekAnswer> WeekAnswers { get; } = new();
    public List<RamadanAnswer> RamadanAnswers { get; } = new();
    public List<DailyProjectAnswer> DailyAnswers { get; } = new();
    public List<Message> Messages { get; } = new();
    public List<ResetCode> ResetCodes { get; } = new();
    /// <summary>Every mail the server "sent", as written to the console.</summary>
    public List<string> Outbox { get; } = new();

    private int _lastId = 1000;
    public int NewId() => ++_lastId;

    public static DateTime Today => DateTime.SpecifyKind(DateTime.Now.Date, DateTimeKind.Unspecified);

    public Household ByFamily(string code) => Households.FirstOrDefault(h => h.FamilyCode == code?.Trim());
    public Household ByToken(string token) =>
        !string.IsNullOrEmpty(token) && Tokens.TryGetValue(token, out var family) ? ByFamily(family) : null;
    public Household ByEmail(string email) => Households.FirstOrDefault(h =>
        !string.IsNullOrEmpty(h.Email) && string.Equals(h.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));
    public Project Project(int id) => Projects.FirstOrDefault(p => p.Id == id);
    public ProjectWeekRow Week(int weekId) => Weeks.FirstOrDefault(w => w.Week.Id == weekId);

    public string IssueToken(Household h)
    {
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
        Tokens[token] = h.FamilyCode;
        return token;
    }

    /// <summary>Answered: a survey or a week answer is stored; consumed: a survey, else the week answer says so.</summary>
    public (bool Answered, bool Consumed) WeekState(string personCode, int projectId, int weekId)
    {
        bool survey = Surveys.Any(s => s.PersonCode == personCode && s.Project?.Id == projectId && s.Week?.Id == weekId);
        var answer = WeekAnswers.LastOrDefault(a => a.PersonCode == personCode && a.ProjectId == projectId && a.WeekId == weekId);
        return (survey || answer != null, survey || (answer?.ConsumedAnyGoods ?? false));
    }

    public List<DailyProjectAnswer> DailyFor(string personCode, int projectId, int weekId) =>
        DailyAnswers.Where(a => a.PersonCode == personCode && a.Project?.Id == projectId && a.Week?.Id == weekId).ToList();

    // ---- Loading ----

    public static string DefaultSeedPath(string contentRoot)
    {
        foreach (var dir in new[] { AppContext.BaseDirectory, contentRoot, Directory.GetCurrentDirectory() })
        {
            var path = Path.Combine(dir ?? "", "seed.json");
            if (File.Exists(path)) return path;
        }
        throw new FileNotFoundException("seed.json was not found next to the server nor in its content root.");
    }

    public static StandInState Load(string path)
    {
        var seed = JsonConvert.DeserializeObject<Seed>(File.ReadAllText(path), Api.JsonSettings)
                   ?? throw new InvalidDataException($"{path} is empty.");
        var s = new StandInState
        {
            AppStatus = seed.AppStatus ?? "normal",
            RamadanToday = seed.RamadanToday,
            Projects = seed.Projects ?? new(),
            Households = seed.Households ?? new(),
            NewHousehold = seed.NewHousehold ?? new(),
            Products = seed.Products ?? new(),
            Shops = seed.Shops ?? new(),
        };
        foreach (var v in seed.StoreVersions ?? new()) s.StoreVersions[v.Key] = v.Value;

        // Languages: one text column per language, in the order of Languages; each translated text
        // is also a key of itself, so that translating it again keeps it.
        var texts = seed.Texts ?? new();
        foreach (var t in texts.Where(t => t.Value == null || t.Value.Length != seed.Languages.Count))
            throw new InvalidDataException($"seed text '{t.Key}' must have {seed.Languages.Count} translations.");
        for (int i = 0; i < seed.Languages.Count; i++)
        {
            var lang = seed.Languages[i];
            var table = texts.ToDictionary(t => t.Key, t => t.Value[i]);
            foreach (var text in texts.Values.Select(v => v[i]).Where(v => v != null)) table.TryAdd(text, text);
            lang.Data = JsonConvert.SerializeObject(table);
            s.Languages.Add(lang);
        }
        foreach (var key in s.Projects.SelectMany(DataKeys).Where(k => !texts.ContainsKey(k)).Distinct())
            Console.WriteLine($"seed: no translation for data key '{key}'");

        // Weeks are placed relative to today.
        foreach (var w in seed.Weeks ?? new())
        {
            if (s.Project(w.ProjectId) == null) throw new InvalidDataException($"week {w.Id}: unknown project {w.ProjectId}");
            var start = Today.AddDays(w.StartOffsetDays);
            var end = start.AddDays(Math.Max(1, w.Days) - 1);
            s.Weeks.Add(new ProjectWeekRow
            {
                ProjectId = w.ProjectId,
                Week = new Week { Id = w.Id, StartDay = start, EndDay = end, Name = w.Name ?? $"{start:dd.MM.yyyy} - {end:dd.MM.yyyy}" },
            });
        }

        foreach (var a in seed.WeekAnswers ?? new())
        {
            var week = s.Week(a.WeekId) ?? throw new InvalidDataException($"week answer: unknown week {a.WeekId}");
            s.WeekAnswers.Add(new PersonWeekAnswer
            { PersonCode = a.PersonCode, ProjectId = week.ProjectId, WeekId = a.WeekId, ConsumedAnyGoods = a.ConsumedAnyGoods, CreatedAt = DateTime.Now });
        }

        foreach (var ss in seed.Surveys ?? new()) s.Surveys.Add(s.BuildSeedSurvey(ss));
        return s;
    }

    private static IEnumerable<string> DataKeys(Project p) =>
        new[] { p.Name }.Concat(p.Questions.SelectMany(q => new[] { q.Title, q.Description }
            .Concat(q.Choices.Select(c => c.Title)))).Where(k => !string.IsNullOrEmpty(k));

    /// <summary>A seed survey as the app would have sent it: reduced project, answers carrying {Id, Type}.</summary>
    private Survey BuildSeedSurvey(SeedSurvey ss)
    {
        var project = Project(ss.ProjectId) ?? throw new InvalidDataException($"survey: unknown project {ss.ProjectId}");
        var week = Week(ss.WeekId);
        if (week == null || week.ProjectId != project.Id) throw new InvalidDataException($"survey: week {ss.WeekId} is not a week of project {project.Id}");
        var day = Today.AddDays(ss.DayOffset);
        var survey = new Survey
        {
            Id = NewId(),
            PersonCode = ss.PersonCode,
            Project = new Project { Id = project.Id, ConsumptionType = project.ConsumptionType, IsWeeklySpecialSurvey = project.IsWeeklySpecialSurvey },
            Week = Api.Clone(week.Week),
            CreatedAt = day.AddHours(20),
        };
        foreach (var q in project.Questions.OrderBy(q => q.Order))
        {
            var given = ss.Answers?.FirstOrDefault(a => a.Question?.Id == q.Id) ?? new Answer();
            var answer = new Answer
            {
                Id = NewId(),
                Question = new Question { Id = q.Id, Type = q.Type, IsWeeklyQuestion = q.IsWeeklyQuestion },
                Text = given.Text?.Replace("{DAY}", day.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture))
                                 .Replace("{DAYTIME}", day.AddHours(13).ToString("dd.MM.yyyy - HH:mm", CultureInfo.InvariantCulture)),
                DecimalValue = given.DecimalValue,
                UnitCode = given.UnitCode,
            };
            var choice = given.Choice == null ? null : q.Choices.FirstOrDefault(c => c.Id == given.Choice.Id);
            if (choice != null)
            {
                answer.Choice = choice.Clone();
                answer.ChoiceCode = choice.Code;
                answer.ChoiceMultiCodeText = choice.Code.ToString(CultureInfo.InvariantCulture);
                answer.Text ??= Languages.FirstOrDefault(l => l.IsDefault)?.GetValue(choice.Title) ?? choice.Title;
            }
            survey.Answers.Add(answer);
        }
        return survey;
    }
}

/// <summary>The seed file's form (seed.json).</summary>
public class Seed
{
    public string AppStatus { get; set; }
    /// <summary>The day the Ramadan questions are asked for (e.g. "2027-02-12"); null: the real day.</summary>
    public DateTime? RamadanToday { get; set; }
    /// <summary>Store version per platform ("android", "iOS") as plain text, e.g. "1.0".</summary>
    public Dictionary<string, string> StoreVersions { get; set; }
    /// <summary>Id, Name, IsDefault, IsRightToLeft, Revision; Data is built from Texts.</summary>
    public List<Language> Languages { get; set; } = new();
    /// <summary>Key → one text per language, in the order of Languages.</summary>
    public Dictionary<string, string[]> Texts { get; set; }
    public List<Project> Projects { get; set; }
    public List<SeedWeek> Weeks { get; set; }
    public Household NewHousehold { get; set; }
    public List<Household> Households { get; set; }
    public List<SeedWeekAnswer> WeekAnswers { get; set; }
    public List<SeedSurvey> Surveys { get; set; }
    public List<Product> Products { get; set; }
    public List<Shop> Shops { get; set; }
}

public class SeedWeek
{
    public int Id { get; set; }
    public int ProjectId { get; set; }
    /// <summary>First day relative to the day the server starts (0 = today).</summary>
    public int StartOffsetDays { get; set; }
    public int Days { get; set; } = 7;
    public string Name { get; set; }
}

public class SeedWeekAnswer
{
    public string PersonCode { get; set; }
    public int WeekId { get; set; }
    public bool ConsumedAnyGoods { get; set; }
}

/// <summary>A stored survey; answer texts may use {DAY} (dd.MM.yyyy) and {DAYTIME} (dd.MM.yyyy - HH:mm) of DayOffset.</summary>
public class SeedSurvey
{
    public string PersonCode { get; set; }
    public int ProjectId { get; set; }
    public int WeekId { get; set; }
    public int DayOffset { get; set; }
    /// <summary>Only Question.Id, Text, Choice.Id, DecimalValue and UnitCode are read.</summary>
    public List<Answer> Answers { get; set; }
}
