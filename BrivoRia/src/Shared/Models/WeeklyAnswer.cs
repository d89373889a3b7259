/*
 * Holds one weekly-survey answer; it has the same value fields as Answer, without the product,
 * basket text and survey shop.
 */
using BrivoRia.Models;

namespace BrivoRia.Shared.Models
{
    /// <summary>
    /// The answer to one question of a weekly survey.
    /// </summary>
    public class WeeklyAnswer
    {
        public int Id { get; set; }
        public Question Question { get; set; }
        public string Text { get; set; }
        public Choice Choice { get; set; }
        public int ChoiceCode { get; set; }
        public string ChoiceMultiCodeText { get; set; }
        public string MultiSelectionAnswer { get; set; }
        public decimal DecimalValue { get; set; }
        public int UnitCode { get; set; }
        /// <summary>
        /// Nullable, so an unset level stays distinct from level 0.
        /// </summary>
        public int? SyncTransactionLevel { get; set; }
        public IndShop Shop { get; set; }
    }
}
