/*
 * Lets the user pick a shop from a searchable list kept by ShopsViewModel. Items reload each time
 * the page appears, and every change to the search text is passed on. A pick is broadcast through
 * MessagingCenter, the selection is cleared, and the page pops itself.
 */
using BrivoRia.Models;
using RenneRio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneRio.Views
{
    /// <summary>Shop picker for a diary basket; the chosen shop is sent as "SelectShop".</summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShopsPage : ContentPage
    {
        private ShopsViewModel viewModel;

        public ShopsPage()
        {
            InitializeComponent();
            BindingContext = viewModel = new ShopsViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearing, so coming back to this page reloads the list.
            viewModel.LoadItemsCommand.Execute(null);
        }

        private void ShopSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            viewModel.SearchCommand.Execute(e.NewTextValue);
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var shop = args.SelectedItem as Shop;
            // Clearing SelectedItem below raises this handler again with null, and this check ends
            // that second call.
            if (shop == null)
                return;

            // Only subscribers registered for the sender type ShopsPage, the argument type Shop
            // and the name "SelectShop" receive this.
            MessagingCenter.Send<ShopsPage, Shop>(this, "SelectShop", shop);
            ShopList.SelectedItem = null;
            await Navigation.PopAsync();
        }
    }
}
