/*
 * Holds one project week's bindable state: the Week, whether it is answered, and basket and survey
 * counts kept as strings. IsAnswered, BasketCount and SurveyCount raise PropertyChanged with their
 * own name on every set, even when the value is unchanged. Week, ConsumedAnyGoods and CultureText
 * raise nothing, so views bound to them are not refreshed when they change.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using BrivoRia.Shared.Models;
using Newtonsoft.Json;

namespace RenneRio.Models
{
    public class ProjectWeek : INotifyPropertyChanged
    {
        public Week Week { get; set; }

        private bool _isAnswered;

        public bool IsAnswered
        {
            get => _isAnswered;
            set
            {
                _isAnswered = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsAnswered"));
            }
        }

        private string _basketCount;

        public string BasketCount
        {
            get => _basketCount;
            set
            {
                _basketCount = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BasketCount"));
            }
        }

        private string _surveyCount;

        public string SurveyCount
        {
            get => _surveyCount;
            set
            {
                _surveyCount = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SurveyCount"));
            }
        }

        public bool ConsumedAnyGoods { get; set; }

        /// <summary>
        /// These attributes leave CultureText out of JSON serialization and out of database
        /// mapping.
        /// </summary>
        [JsonIgnore]
        [NotMapped]
        public string CultureText { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
