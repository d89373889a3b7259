/*
 * Lists the bills of one basket and routes the user from it to adding, editing or removing a bill,
 * or on to the summary. The constructor builds a BillListViewModel over the basket and binds it.
 * Every NewBillPage push reuses the basket's shopping date and shop name. In display mode the list
 * is read-only: add and save are hidden and row selection opens nothing.
 */
using RenneRio.Common;
using RenneRio.ViewModels;
using BrivoRia.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SummaryBillListPage : ContentPage
    {
        /// <summary>
        /// Set once in the constructor; read again when a row is selected and passed on to
        /// SummeryPage.
        /// </summary>
        private readonly bool isDisplayMode;
        private DiaryWelcomePage _diaryPage { get; set; }
        public SummaryBillListPage(Basket basket, DiaryWelcomePage diaryWelcome, bool isDisplayMode = false)
        {
            _diaryPage = diaryWelcome;
            this.isDisplayMode = isDisplayMode;
            ViewModel = new BillListViewModel(Navigation, basket, isDisplayMode);
            InitializeComponent();
            BindingContext = ViewModel;
            if (isDisplayMode)
            {
                AddButton.IsVisible = false;
                SaveButton.IsVisible = false;
                Title = ViewModel.billListPage_titleSecond;
            }

            // The order matters: index 0 is the opening product and index 1 the packet product,
            // which Picker_SelectedIndexChanged maps to isPackagedGoods.
            _picker.ItemsSource = new List<string> { ViewModel.billListPage_openingProduct, ViewModel.billListPage_packetProduct };
            _picker.SelectedIndexChanged += Picker_SelectedIndexChanged;
            // A basket with no bills opens the bill form right away, as if Add had been tapped,
            // unless it is only shown. BeginInvokeOnMainThread posts the push until after
            // construction, because navigation cannot run from inside the constructor.
            if (basket.BillCount == 0 && !isDisplayMode) // it will trigger normal add item button click event.
                Task.Run(() => { Device.BeginInvokeOnMainThread(() => { AddItem_Clicked(this, null); }); });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        public BillListViewModel ViewModel { get; set; }
        async void AddItem_Clicked(object sender, EventArgs e)
        {
            // The third argument is true, the same value the picker passes for index 1, and the
            // null bill means a new bill rather than an edit.
            await Navigation.PushAsync(new NewBillPage(_diaryPage._project, Navigation, true, ViewModel._basket.ShoppingDate, ViewModel._basket.Shop.ShopName, null, false));
        }
        async void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Resetting SelectedIndex to -1 below raises this handler again, so this return keeps
            // it from pushing a second page.
            if (_picker.SelectedIndex == -1) return;
            var isPackagedGoods = _picker.SelectedIndex == 1;
            await Navigation.PushAsync(new NewBillPage(_diaryPage._project, Navigation, isPackagedGoods, ViewModel._basket.ShoppingDate, ViewModel._basket.Shop.ShopName, null, false));
            // Clears the choice so the same option can be picked again next time.
            _picker.SelectedIndex = -1;
        }

        void EditItem(object sender, EventArgs e)
        {
            var button = sender as Button;
            var bill = button.BindingContext as Bill;
            // Routes through the selection handler, so the display-mode check there also blocks
            // the edit button.
            BillListView_ItemSelected(this, new SelectedItemChangedEventArgs(bill));
        }

        void RemoveItem(object sender, EventArgs e)
        {
            var button = sender as Button;
            var bill = button.BindingContext as Bill;
            // The row's bill comes from the button's BindingContext; removal itself is left to the
            // view model's command.
            ViewModel.RemoveCommand.Execute(bill);
        }

        async void Go_SummaryPage(object sender, EventArgs e)
        {
            // Must run before the loop, which reads IsFilledUp.
            ViewModel.ControlFilledUpBills(); // init Bill.IsFilledUp property for all bills
            foreach (var bill in ViewModel._basket.Bills)
            {
                if (!bill.IsFilledUp)
                {
                    await DisplayAlert(ViewModel.warning, ViewModel.billListPage_controlWarning, ViewModel.ok);
                    return;
                }
            }

            // An empty basket passes the loop above with no alert, so emptiness is checked
            // separately here.
            if (ViewModel.BillCount == 0)
            {
                await DisplayAlert(ViewModel.error, ViewModel.billListPage_noProductError, ViewModel.ok);
                return;
            }

            await Navigation.PushAsync(new SummeryPage(ViewModel._basket, _diaryPage, isDisplayMode));
        }
        async void Go_Back(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        async void BackButtonConfirmation()
        {
            if (await DisplayAlert(ViewModel.warning, ViewModel.billListPage_unsaveChanges, ViewModel.yes, ViewModel.no))
            {
                await Navigation.PopAsync();
            }
        }

        async void BillListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Setting SelectedItem to null below raises this event again with no item; this return
            // ends that second call.
            if (e.SelectedItem == null)
                return;

            if (isDisplayMode)
            {
                BillListView.SelectedItem = null;
                return;
            }

            var bill = (Bill)e.SelectedItem;
            // The bill is taken before the selection is cleared, so the same row can be tapped
            // again after returning.
            BillListView.SelectedItem = null;
            // Unlike adding, the selected bill is passed in place of null, so the form opens on
            // that bill.
            await Navigation.PushAsync(new NewBillPage(_diaryPage._project, Navigation, true, ViewModel._basket.ShoppingDate, ViewModel._basket.Shop.ShopName, bill, false));
        }
    }
}
