/*
 * Loads the list of shops from a data store and filters it by search text. The constructor starts
 * the load through LoadItemsCommand. The load and the search both refill the same Shops collection
 * and share the IsBusy flag, so while one is running a call to the other returns without doing
 * anything.
 */
using RenneRio.Services;
using RenneRio.ViewModels;
using BrivoRia.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Collections.ObjectModel;

namespace RenneRio.ViewModels
{
    public class ShopsViewModel : BaseViewModel
    {
        #region Variables for multi language support
        public string shops_searchbar_search => LanguageManager.Instance.GetValue("shops_searchbar_search") ?? "";
        public string shops_chooseMarket => LanguageManager.Instance.GetValue("shops_chooseMarket") ?? "";
        public string error => LanguageManager.Instance.GetValue("error") ?? "";
        public string ok => LanguageManager.Instance.GetValue("ok") ?? "";
        public string selectionPage_InternetError => LanguageManager.Instance.GetValue("selectionPage_InternetError") ?? "";
        #endregion

        public ObservableCollection<Shop> Shops { get; set; }
        public Command LoadItemsCommand { get; set; }
        public Command SearchCommand { get; set; }

        /// <summary>
        /// Resolved once, so a search runs on the store that loaded the shops; a new StoreServices
        /// when no store is registered.
        /// </summary>
        public IDataStore<Shop> DataStore { get; } = DependencyService.Get<IDataStore<Shop>>() ?? new StoreServices();

        public ShopsViewModel()
        {
            Title = shops_chooseMarket;
            Shops = new ObservableCollection<Shop>();

            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());

            SearchCommand = new Command<string>(async (str) => await SearchItemsCommand(str));
            // Starts the first load at construction. Because the command wraps an async lambda,
            // the constructor returns before the shops arrive.
            LoadItemsCommand.Execute(null);
        }

        async Task ExecuteLoadItemsCommand()
        {
            // The busy check drops overlapping calls instead of queuing them, so a search started
            // during a load is ignored.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // The list is cleared before awaiting, so it stays empty if the fetch throws;
                // the error is written to debug output and shown.
                Shops.Clear();
                var items = await DataStore.GetItemsAsync(true);
                foreach (var item in items)
                {
                    Shops.Add(item);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
                await Application.Current.MainPage.DisplayAlert(error, selectionPage_InternetError, ok);
            }
            finally
            {
                // Reset in finally so that a failed call does not block later loads and searches.
                IsBusy = false;
            }
        }
        /// <summary>
        /// Follows the same refill pattern as the load, but passes the search text straight to the
        /// store. A failure is only written to debug output, which leaves the list empty with no
        /// alert.
        /// </summary>
        public async Task SearchItemsCommand(string search)
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                Shops.Clear();
                var items = await DataStore.SearchItemsAsync(search);
                foreach (var item in items)
                {
                    Shops.Add(item);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

    }


}
