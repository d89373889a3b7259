// Backend stand-in: the survey area's endpoints: the weekly part of weekly-special panels.
using BrivoRia.Shared.Models;
using BrivoRia.Shared.Models.Requests;

namespace RenneRio.Stubs.Server;

public partial class StandInState
{
    /// <summary>The weekly parts stored by POST WeeklySurvey.</summary>
    public List<WeeklySurvey> WeeklySurveys { get; } = new();
}

public static partial class Api
{
    static partial void MapSurveyArea(RouteGroupBuilder api, StandInState S)
    {
        // The person's last weekly part of the panel, of whichever week; JSON null when none.
        api.MapPost("WeeklySurvey/UserWeeklySurvey", async (HttpContext c) =>
        {
            var req = await Read<WeeklySurveyRequest>(c);
            var h = Caller(c);
            lock (S)
            {
                Member(h, req.PersonCode);
                HouseholdProject(S, h, req.ProjectId);
                return Json(S.WeeklySurveys.LastOrDefault(w => w.PersonCode == req.PersonCode && w.Project?.Id == req.ProjectId));
            }
        });

        api.MapPost("WeeklySurvey", async (HttpContext c) =>
        {
            var survey = await Read<WeeklySurvey>(c);
            var h = Caller(c);
            lock (S)
            {
                Member(h, survey.PersonCode);
                var project = HouseholdProject(S, h, survey.Project?.Id ?? 0);
                if (!project.IsWeeklySpecialSurvey) throw new Refusal(400, $"Project {project.Id} has no weekly part.");
                var week = WeekOf(S, project, survey.Week?.Id);
                survey.Id = S.NewId();
                survey.CreatedAt = DateTime.Now;
                survey.Week = Clone(week.Week);
                survey.Answers ??= new();
                foreach (var a in survey.Answers) a.Id = S.NewId();
                S.WeeklySurveys.Add(survey);
                return Json(survey);
            }
        });
    }
}
