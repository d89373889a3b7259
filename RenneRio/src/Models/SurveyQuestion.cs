/*
 * Wraps a Question and its Answer as a bindable survey item that can form a tree through Parent
 * and Children. IsAnswered and ShowError store a value and notify only for root questions, whose
 * Question has no Parent. On nested questions both setters do nothing, so both flags stay false.
 * NewQuestion builds a fresh, displayable copy with an empty Answer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using BrivoRia.Shared.Models;

namespace RenneRio.Models
{
    public class SurveyQuestion : INotifyPropertyChanged
    {
        public int Id { get; set; }
        public Question Question { get; set; }
        public Answer Answer { get; set; }
        public List<SurveyFiles> Files { get; set; }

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
                        // ShowError's setter applies the same root check and notifies first, so
                        // listeners see the ShowError change before the IsAnswered one.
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

        /// <summary>
        /// Reading this, like DisplayInRoot, needs Question to be set.
        /// </summary>
        public bool IsMultiLevelQuestion => Question.Type == QuestionType.MultiLevelList || Question.Type == QuestionType.Matrix;

        public SurveyQuestion Parent { get; set; }

        public IEnumerable<SurveyQuestion> RootSqList { get; set; }

        public List<SurveyQuestion> Children { get; } = new List<SurveyQuestion>();

        public bool DisplayInRoot => Question.Parent == null;

        public string BasketSurveyDescription { get; set; }

        /// <summary>
        /// ShowError is assigned after Question because its setter reads Question.Parent. Files,
        /// Parent, RootSqList and Children are not copied, so the copy starts with null Files and
        /// an empty Children list.
        /// </summary>
        public SurveyQuestion NewQuestion()
        {
            return new SurveyQuestion
            {
                Answer = new Answer() { Question = this.Question },
                _isAnswered = false,
                ShouldDisplay = true,
                Question = this.Question,
                ShowError = false,
                Id = Question.Id
            };
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
