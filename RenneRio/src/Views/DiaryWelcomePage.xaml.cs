/*
 * Shows one diary week for the family. On each appearance it posts the week to the basket service
 * and fills AvailableRecords with the returned baskets. If any come back, it marks the shared
 * ProjectWeek as answered. It also labels the main button by whether Settings holds a current
 * basket with bills. The button and list handlers then push bill, selection, camera or image
 * pages, passing this page or the week number along. The page is its own binding context, so the
 * localized label properties bind directly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BrivoRia.Models;
using BrivoRia.Shared.Models;
using RenneRio.Helpers;
using RenneRio.Models;
using RenneRio.Services;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DiaryWelcomePage : ContentPage
    {
        private int _projectId;

        /// <summary>
        /// Puts the current FamilyName into the {FAMILY_NAME} placeholder of the localized welcome
        /// text.
        /// </summary>
        public string dairyWelcome_label_welcome { get => LanguageManager.Instance.GetValue("dairyWelcome_label_welcome").Replace("{FAMILY_NAME}", FamilyName); }
        public string dairyWelcome_label_lastRecord { get => LanguageManager.Instance.GetValue("dairyWelcome_label_lastRecord") ?? ""; }
        public string trn_project_name { get => LanguageManager.Instance.GetValue("trn_project_name") ?? ""; }
        public string dairyWelcome_button_newShoppingRecord { get => LanguageManager.Instance.GetValue("dairyWelcome_button_newShoppingRecord") ?? ""; }

        public string dairyWelcome_button_takeVoucherPhoto { get => LanguageManager.Instance.GetValue("dairyWelcome_button_takeVoucherPhoto") ?? ""; }


        public string diaryWelcomePage_shoppingContinue { get => LanguageManager.Instance.GetValue("diaryWelcomePage_shoppingContinue") ?? ""; }


        public string diaryWelcomePage_newShopping { get => LanguageManager.Instance.GetValue("diaryWelcomePage_newShopping") ?? ""; }

        public string dairyWelcome_button_billShow { get => LanguageManager.Instance.GetValue("dairyWelcome_button_billShow") ?? ""; }

        public ProjectWeek projectWeek { get; set; }

        public string FamilyName
        {
            get => _familyName;
            set
            {
                _familyName = value;
                OnPropertyChanged("FamilyName");
            }
        }

        public string ProjectTitle
        {
            get => _title;
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }
        public Basket basket { get; set; } = new Basket();

        public ObservableCollection<Basket> AvailableRecords { get; set ; }

        string _title = string.Empty;
        public Project _project { get; set; }


        /// <summary>
        /// Read from Settings once, when the page is built.
        /// </summary>
        public string _familyName = Settings.FamilyName;
        public DiaryWelcomePage(Project project, ProjectWeek week)
        {
            // Project names containing "trn_" are shown as the localized trn_project_name text
            // instead of the raw name.
            ProjectTitle = project.Name.Contains("trn_") ? trn_project_name : project.Name ;

            _projectId = project.Id;
            projectWeek = week;
            _project = project;

            AvailableRecords = new ObservableCollection<Basket>();

            // The binding context is set before InitializeComponent, so the XAML bindings resolve
            // against this page's properties.
            BindingContext = this;
            InitializeComponent();
            
            
        }
        protected override async void OnAppearing()
        {
            
            // Cleared on every appearance, so coming back from a pushed page reloads the list
            // instead of adding the same baskets again.
            AvailableRecords.Clear();

            var request = new BrivoRia.Shared.Models.Requests.FamilyBasketRequest()
            {
                WeekReq = projectWeek.Week
            };

            try
            {
                var result = await ServiceHelper.CmosHttpPost("Basket/FamilyBaskets", JsonConvert.SerializeObject(request));

                List<Basket> baskets = JsonConvert.DeserializeObject<List<Basket>>(result);

                // Items are added one at a time into the existing ObservableCollection, so the
                // bound list is notified of each one.
                baskets.ForEach(b => AvailableRecords.Add(b));
                // A basket sent from the photo pages answers the week too (SummeryPage marks it
                // for a basket of lines); the week list shows the same ProjectWeek.
                if (baskets.Count > 0)
                    projectWeek.ConsumedAnyGoods = projectWeek.IsAnswered = true;

                var currBasket = Settings.CurrentBasket;
                // This is the same BillCount > 0 test that GoBarcode_Page uses, so the button text
                // matches where a tap leads.
                if (currBasket != null && currBasket.BillCount > 0)
                {
                    GotoBarcodePageButton.Text = diaryWelcomePage_shoppingContinue;
                }
                else
                {
                    GotoBarcodePageButton.Text = diaryWelcomePage_newShopping;
                }


            }
            catch (Exception exception)
            {
                // If the post or the deserialization fails, the message is only written to the
                // console. The list stays empty and the button keeps whatever text it had.
                Console.WriteLine(exception.Message);
            }
        }

        private async void GoBarcode_Page(object sender, EventArgs e)
        {
            var currBasket = Settings.CurrentBasket;
            // With bills in the current basket, the tap continues that basket in BillListPage.
            // Otherwise it opens SelectionPage modally with 1, the project id and the week.
            if(currBasket !=null && currBasket.BillCount >0)
                await this.Navigation.PushAsync(new BillListPage(currBasket, this,false));
            else
                Device.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PushModalAsync(new NavigationPage(new SelectionPage(1, _projectId, projectWeek.Week, this)));
                });
        }
        private async void GoFoto_Page(object sender, EventArgs e)
        {
            // The page keeps a single basket instance, which is stamped with the week before every
            // camera visit.
            basket.WeekDef = projectWeek.Week;
            await this.Navigation.PushAsync(new CameraPage(basket));
        }

        private void EditRecords_Clicked(object sender, EventArgs e)
        {

        }

        private async void RecordSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection below fires this event again with null, and this return ends
            // that second call.
            if (e.SelectedItem == null)
            {
                return;
            }

            await Navigation.PushAsync(new SummaryBillListPage((Basket)e.SelectedItem, this, true));

            // Deselecting lets the same row be tapped again later.
            ListView.SelectedItem = null;
        }

        private async void ShowBills_Clicked(object sender, EventArgs e)
        {
            // The image bill page gets only the week number, not the project or the basket.
            await this.Navigation.PushAsync(new Diary.ImageBillPage(projectWeek.Week));

        }
    }
}
