/*
 * Code-behind for a page that lists a basket's bills and lets the user add, edit and remove them,
 * then move on to a summary. It builds a BillListViewModel from the basket and the display flag
 * and binds the page to it. List taps, row buttons and a two-entry picker all push NewBillPage
 * with the diary page's _project and the basket's shopping date and shop name. In display mode the
 * add and save buttons are hidden, taps are ignored, and the flag is passed on to the summary
 * page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BrivoRia.Models;
using RenneRio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BillListPage : ContentPage
    {
        private DiaryWelcomePage _diaryPage { get; set; }

        private readonly bool isDisplayMode;

        public BillListPage(Basket basket, DiaryWelcomePage diaryWelcome, bool isDisplayMode = false)
        {
            _diaryPage = diaryWelcome;
            this.isDisplayMode = isDisplayMode;

            // The ViewModel is created before the code below because the display-mode title and
            // the picker entries read their strings from it.
            ViewModel = new BillListViewModel(Navigation, basket, isDisplayMode);

            InitializeComponent();
            BindingContext = ViewModel;
            if (isDisplayMode)
            {
                AddButton.IsVisible = false;
                SaveButton.IsVisible = false;
                Title = ViewModel.billListPage_titleSecond;
            }

            // Order matters: Picker_SelectedIndexChanged treats index 1, the packet entry, as
            // packaged goods and index 0 as not.
            _picker.ItemsSource = new List<string>
            {
                ViewModel.billListPage_openingProduct,
                ViewModel.billListPage_packetProduct
            };
            _picker.SelectedIndexChanged += Picker_SelectedIndexChanged;

            if (basket.BillCount == 0)
            {
                // For an empty basket the add page is queued to the main thread, so it opens after
                // the constructor has returned.
                Task.Run(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        AddItem_Clicked(this, null);
                    });
                });
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        public BillListViewModel ViewModel { get; set; }

        private async void AddItem_Clicked(object sender, EventArgs e)
        {
            // Passes true where the picker path passes isPackagedGoods, and null as the last
            // argument, as the picker path does.
            await Navigation.PushAsync(new NewBillPage(_diaryPage._project, Navigation, true, ViewModel._basket.ShoppingDate, ViewModel._basket.Shop.ShopName, null));

        }

        private async void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Setting the index back to -1 at the end raises this handler again, and this return
            // keeps that second call from navigating.
            if (_picker.SelectedIndex == -1)
                return;

            bool isPackagedGoods = _picker.SelectedIndex == 1;

            await Navigation.PushAsync(new NewBillPage(_diaryPage._project, Navigation, isPackagedGoods, ViewModel._basket.ShoppingDate, ViewModel._basket.Shop.ShopName, null));

            // Picker seçimini sıfırla
            _picker.SelectedIndex = -1;
        }

        /// <summary>
        /// Routes the row's bill through the list-selection handler, so display mode and navigation
        /// behave the same as a tap.
        /// </summary>
        void EditItem(object sender, EventArgs e)
        {
            var button = sender as Button;

            Bill bill = button.BindingContext as Bill;

            BillListView_ItemSelected(this, new SelectedItemChangedEventArgs(bill));
        }


        void RemoveItem(object sender, EventArgs e)
        {
            var button = sender as Button;

            Bill bill = button.BindingContext as Bill;

            ViewModel.RemoveCommand.Execute(bill);
        }

        private async void Go_SummaryPage(object sender, EventArgs e)
        {
            // Runs before the loop below reads each bill's IsFilledUp.
            ViewModel.ControlFilledUpBills();

            foreach (Bill item in ViewModel.Bills)
            {
                if (!item.IsFilledUp)
                {
                    await DisplayAlert(ViewModel.warning, ViewModel.billListPage_controlWarning, ViewModel.ok);
                    return;
                }
            }

            // With an empty list the loop above finds nothing to flag, so this check is what stops
            // an empty basket.
            if (ViewModel.BillCount == 0)
            {
                await DisplayAlert(ViewModel.error, ViewModel.billListPage_noProductError, ViewModel.ok);
                return;
            }

            await Navigation.PushAsync(new SummeryPage(ViewModel._basket, _diaryPage, isDisplayMode));
        }

        private async void Go_Back(object sender, EventArgs e)
        {
            // Closes a modal page, while BackButtonConfirmation pops from the navigation stack.
            await Navigation.PopModalAsync();
        }

        private async void BackButtonConfirmation()
        {
            // Pops only when the user answers yes.
            if (await DisplayAlert(ViewModel.warning,
                ViewModel.billListPage_unsaveChanges,
                ViewModel.yes,
                ViewModel.no))
            {
                await Navigation.PopAsync();
            }
        }

        private async void BillListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null) return;

            if (isDisplayMode)
            {
                // Clearing the selection raises this handler again with null, which the check
                // above ignores, and lets the same row be tapped again.
                BillListView.SelectedItem = null;
                return;
            }

            Bill bill = (Bill)e.SelectedItem;

            BillListView.SelectedItem = null;

            await Navigation.PushAsync(new NewBillPage(_diaryPage._project, Navigation, true, ViewModel._basket.ShoppingDate, ViewModel._basket.Shop.ShopName, bill));
        }
    }
}
