using System.Collections.Generic;

namespace BrivoRia.Shared.Models
{
    /// <summary>
    /// A panel project with its questions and the switches that choose how it is answered.
    /// </summary>
    public class Project
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public List<Question> Questions { get; set; } = new List<Question>();
        public ConsumptionType ConsumptionType { get; set; }
        public BarcodeType BarcodeType { get; set; }
        public bool IsActive { get; set; }
        public bool IsActiveForUser { get; set; }
        public bool IsPersonalProject { get; set; }
        public bool IsWeeklySpecialSurvey { get; set; }
        public bool IsSurveyBasket { get; set; }
        public bool IsShoppingDiary { get; set; }
        public bool IsRecordList { get; set; }
        public bool IsDailyProject { get; set; }
        public bool ForRamadan { get; set; }
        public bool MustAnswerWithOrder { get; set; }
        public bool DisplaysTimeInProject { get; set; }

        /// <summary>
        /// One question id, or several separated by '|', such as "12|15".
        /// </summary>
        public string SpecialWeeklyQuestionsId { get; set; }

        public int MainQuestionId { get; set; }
        public int BasketMainQuestionId { get; set; }
        public int OtherMainQuestionId { get; set; }
    }
}
