/*
 * Holds bill entries in an observable collection, which reports added and removed items to
 * listeners.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace RenneRio.Models
{
    public class BillListModel : INotifyPropertyChanged
    {
        public ObservableCollection<BillModel> BillsList { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
