using System.Collections.Generic;
using System.ComponentModel;

namespace BrivoRia.Shared.Models
{
    /// <summary>
    /// One option of a question; Title and IsSelected notify so the rows update live.
    /// </summary>
    public class Choice : INotifyPropertyChanged
    {
        public int Id { get; set; }
        public int Code { get; set; }

        private string _title;
        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Title)));
            }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        public bool IsCustomEntry { get; set; }
        public bool IsCustomEntryNumeric { get; set; }
        public string ImageUrl { get; set; }

        /// <summary>
        /// Sort position; 99 puts the choice last.
        /// </summary>
        public int ViewOrder { get; set; }

        /// <summary>
        /// Group number used by CriteriaShuffle questions.
        /// </summary>
        public int CriteriaShuffle { get; set; }

        /// <summary>
        /// An IQL query, or "MULTIPLE" to use MultipleDisplayConditions.
        /// </summary>
        public string DisplayCondition { get; set; }
        public List<DisplayCondition> MultipleDisplayConditions { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Member-wise copy without the original's change listeners.
        /// </summary>
        public Choice Clone()
        {
            var clone = (Choice)MemberwiseClone();
            clone.PropertyChanged = null;
            return clone;
        }
    }
}
