using BrivoRia.Models;

namespace BrivoRia.Shared.Models
{
    /// <summary>
    /// The answer to one question; which value fields are filled depends on the question type.
    /// </summary>
    public class Answer
    {
        public int Id { get; set; }
        public Question Question { get; set; }
        public string Text { get; set; }
        public Choice Choice { get; set; }
        public int ChoiceCode { get; set; }

        /// <summary>
        /// Choice codes from the top level down, separated by '|', such as "2|5".
        /// </summary>
        public string ChoiceMultiCodeText { get; set; }

        /// <summary>
        /// JSON list of LightChoice for multi-selection questions.
        /// </summary>
        public string MultiSelectionAnswer { get; set; }

        public decimal DecimalValue { get; set; }
        public int UnitCode { get; set; }
        public int? SyncTransactionLevel { get; set; }
        public string BasketSurveyText { get; set; }
        public SearchProduct Product { get; set; }
        public SurveyShops SurveyShops { get; set; }
        public IndShop Shop { get; set; }
    }
}
