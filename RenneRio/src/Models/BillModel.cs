/*
 * Describes one bill entry by its barcode, product name and product code, all plain settable
 * strings.
 */
using System.ComponentModel;

namespace RenneRio.Models
{
    public class BillModel : INotifyPropertyChanged
    {
        public string Barcode { get; set; }
        public string ProductName { get; set; }
        public string ProductCode { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

    }
}
