using System.ComponentModel;
using Newtonsoft.Json;

namespace BrivoRia.Models
{
    /// <summary>
    /// One line of a shopping basket: a product, how many and at what price.
    /// </summary>
    public class Bill : INotifyPropertyChanged
    {
        public int Id { get; set; }
        public string Barkod { get; set; }
        public string Code { get; set; }
        public string ProductName { get; set; }
        public int Count { get; set; }
        public decimal Price { get; set; }

        /// <summary>
        /// Weight in grams.
        /// </summary>
        public int Weight { get; set; }

        public string Promotion { get; set; }
        public string PersonCode { get; set; }
        public string PersonName { get; set; }
        public bool IsPackaged { get; set; }
        public bool IsFilledUp { get; set; }

        /// <summary>
        /// Row background: transparent when filled up, light red otherwise.
        /// </summary>
        [JsonIgnore]
        public string UnfilledUpColor => IsFilledUp ? "#00FFFFFF" : "#FFCDD2";

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with an empty name, so every binding to this bill refreshes.
        /// </summary>
        public void RaisePropertyChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }
    }
}
