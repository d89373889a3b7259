/*
 * Represents one weekly survey question with its WeeklyAnswer, as a bindable node linked to a
 * Parent and Children. IsAnswered and ShowError change and notify only when the Question has no
 * Parent. On nested questions their setters are ignored. Marking a question answered also clears
 * its error flag, which raises a ShowError change before the IsAnswered one.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using BrivoRia.Shared.Models;

namespace RenneRio.Models
{
    public class WeeklySurveyQuestion : INotifyPropertyChanged
    {
        public int Id { get; set; }
        public Question Question { get; set; }
        public WeeklyAnswer Answer { get; set; }

        private bool _isAnswered;

        public bool IsAnswered
        {
            get => _isAnswered;
            set
            {
                if (DisplayInRoot)
                {
                    _isAnswered = value;

                    if (value == true)
                    {
                        ShowError = false;
                    }

                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsAnswered"));
                }
            }
        }

        private bool _showError;

        public bool ShowError
        {
            get => _showError;
            set
            {
                if (DisplayInRoot)
                {
                    _showError = value;

                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShowError"));
                }
            }
        }

        public bool ShouldDisplay { get; set; }

        public bool IsMultiLevelQuestion => Question.Type == QuestionType.MultiLevelList || Question.Type == QuestionType.Matrix;

        public WeeklySurveyQuestion Parent { get; set; }

        public IEnumerable<WeeklySurveyQuestion> RootSqList { get; set; }

        /// <summary>
        /// Unlike the other survey item, this list can be replaced as well as filled. It starts
        /// empty, not null.
        /// </summary>
        public List<WeeklySurveyQuestion> Children { get; set; } = new List<WeeklySurveyQuestion>();

        public bool DisplayInRoot => Question.Parent == null;

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
