/*
 * One answer to a basket survey question, holding every answer form side by side: text, choice id
 * and code, and multi-selection text. It also holds product and unit codes and a decimal value.
 */
namespace RenneRio.Models
{
    public class BasketSurveyAnswer
    {
        public int QuestionId { get; set; }
        public string MultiSelectionAnswer { get; set; }
        public string ChoiceMultiCodeText { get; set; }
        public string Text { get; set; }
        public int ChoiceId { get; set; }
        public int ChoiceCode { get; set; }
        public int ProductCode { get; set; }
        public decimal DecimalValue { get; set; }
        public int UnitCode { get; set; }
        /// <summary>
        /// Nullable, so it can be left unset.
        /// </summary>
        public int? SyncTransactionLevel { get; set; }
    }
}
