using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace BrivoRia.Shared.Models
{
    /// <summary>
    /// A survey question with its choices and display rules.
    /// </summary>
    public class Question
    {
        public int Id { get; set; }
        public QuestionType Type { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int Order { get; set; }
        public Question Parent { get; set; }
        public List<Question> Children { get; set; } = new List<Question>();
        public List<Choice> Choices { get; set; } = new List<Choice>();

        /// <summary>
        /// Id of the parent's choice that shows this child question.
        /// </summary>
        public int ChildAnswerId { get; set; }

        /// <summary>
        /// Units as "name:key" pairs separated by '|'.
        /// </summary>
        public string UnitCode { get; set; }

        /// <summary>
        /// 0 means no limit.
        /// </summary>
        public int MaxMultipleSelection { get; set; }

        /// <summary>
        /// Upper limit of a numeric answer; 0 means no limit.
        /// </summary>
        public int GreatherThan { get; set; }

        /// <summary>
        /// An IQL query, or "MULTIPLE" to use MultipleDisplayConditions.
        /// </summary>
        public string DisplayCondition { get; set; }
        public List<DisplayCondition> MultipleDisplayConditions { get; set; }

        public int? QuestionTransactionLevel { get; set; }

        /// <summary>
        /// CriteriaShuffle group numbers separated by '|'.
        /// </summary>
        public string ShuffleCriteria { get; set; }

        public bool IsMandatory { get; set; }
        public bool IsWeeklyQuestion { get; set; }
        public bool IsBasketQuestion { get; set; }
        public bool AnswerControl { get; set; }
        public bool IsOrderChoices { get; set; }

        /// <summary>
        /// The current state of Choices, as saved in a multi-selection answer.
        /// </summary>
        [JsonIgnore]
        public List<LightChoice> LightChoices
        {
            get
            {
                if (Choices == null)
                    return new List<LightChoice>();
                return Choices.Select(c => new LightChoice
                {
                    Id = c.Id,
                    Title = c.Title,
                    Code = c.Code,
                    IsSelected = c.IsSelected
                }).ToList();
            }
        }

        /// <summary>
        /// Deep copy: the clone has its own lists and its own copies of the choices.
        /// </summary>
        public Question Clone()
        {
            var clone = (Question)MemberwiseClone();
            clone.Choices = Choices?.Select(c => c.Clone()).ToList();
            clone.Children = Children == null ? null : new List<Question>(Children);
            clone.MultipleDisplayConditions = MultipleDisplayConditions == null ? null : new List<DisplayCondition>(MultipleDisplayConditions);
            return clone;
        }

        /// <summary>
        /// Restores a saved multi-selection; selected custom entries get back their typed title.
        /// </summary>
        public void UpdateChoices(List<LightChoice> lightChoices)
        {
            if (Choices == null || lightChoices == null)
                return;
            foreach (var lightChoice in lightChoices)
            {
                foreach (var choice in Choices.Where(c => c.Id == lightChoice.Id))
                {
                    choice.IsSelected = lightChoice.IsSelected;
                    if (choice.IsCustomEntry && lightChoice.IsSelected && !string.IsNullOrEmpty(lightChoice.Title))
                        choice.Title = lightChoice.Title;
                }
            }
        }

        /// <summary>
        /// Selects the choice with the given choice's Id and unselects the others.
        /// </summary>
        public void UpdateNormalChoices(Choice selected)
        {
            if (Choices == null || selected == null)
                return;
            foreach (var choice in Choices)
            {
                choice.IsSelected = choice.Id == selected.Id;
            }
        }
    }
}
