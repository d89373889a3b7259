// Backend stand-in: the basket survey's part of a saved survey (its basket split into products).
using BrivoRia.Shared.Models;
using Newtonsoft.Json;
using RenneRio.Models;

namespace RenneRio.Stubs.Server;

public static partial class Api
{
    /// <summary>
    /// A BasketSurvey question's answer holds the whole basket as BasketSurveyAnswer JSON. The
    /// stored survey keeps it and gets one answer per product and basket question, ordered by
    /// level (the product's number, 1..n), in place of the empty basket-question answers sent.
    /// </summary>
    static void SplitBasket(Survey survey, Project project)
    {
        var basket = survey.Answers.FirstOrDefault(a => project.Questions.Any(q => q.Id == a.Question?.Id && q.Type == QuestionType.BasketSurvey));
        if (string.IsNullOrEmpty(basket?.Text)) return;
        var items = JsonConvert.DeserializeObject<List<BasketSurveyAnswer>>(basket.Text);
        survey.Answers.RemoveAll(a => project.Questions.Any(q => q.Id == a.Question?.Id && q.IsBasketQuestion));
        survey.Answers.AddRange(items.OrderBy(i => i.SyncTransactionLevel).Select(i => new Answer
        {
            Question = Clone(project.Questions.FirstOrDefault(q => q.Id == i.QuestionId && q.IsBasketQuestion))
                       ?? throw new Refusal(400, $"Question {i.QuestionId} is not a basket question of project {project.Id}."),
            Text = i.Text,
            DecimalValue = i.DecimalValue,
            UnitCode = i.UnitCode,
            ChoiceCode = i.ChoiceCode,
            Choice = i.ChoiceId == 0 ? null : new Choice { Id = i.ChoiceId },
            ChoiceMultiCodeText = i.ChoiceMultiCodeText,
            MultiSelectionAnswer = i.MultiSelectionAnswer,
            SyncTransactionLevel = i.SyncTransactionLevel,
        }).ToList());
    }
}
