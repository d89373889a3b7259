/*
 * Registration page that binds its own Name, LastName and Password properties and, on a button
 * click, sends them to LoginServices.RegisterAsync. After a successful registration it shows the
 * family code and password held in Settings, reloads cached language data, and checks
 * connectivity. Online, it stores the server's live status and exits on maintenance. Offline, it
 * continues only when Settings.WorksOffline is set; with no connection and no offline mode it
 * throws an ArgumentException, which the catch turns into an internet error alert. IsBusy blocks a
 * second click while a run is in progress.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


using RenneRio.Helpers;
using RenneRio.Services;
using Plugin.Connectivity;

namespace RenneRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterPage : ContentPage
    {
        /// <summary>
        /// Writing these fields directly skips OnPropertyChanged, so bound views are not refreshed.
        /// </summary>
        public string _name = "";
        public string _lastName = "";
        public string _password = "";
        public string Name
        {
            set
            {
                _name = value;
                // The notification reaches XAML bindings because the page is its own
                // BindingContext.
                OnPropertyChanged(nameof(Name));
            }
            get
            {
                return _name;
            }
        }
        public string LastName
        {
            set
            {
                _lastName = value;
                OnPropertyChanged(nameof(LastName));
            }
            get
            {
                return _lastName;
            }
        }
        public string Password
        {
            set
            {
                _password = value;
                OnPropertyChanged(nameof(Password));
            }
            get
            {
                return _password;
            }
        }

        public TranslateExtension translate { get; set; } = new TranslateExtension();
        /// <summary>
        /// Computed once in the constructor; the later update of Settings.LiveAppStatus after
        /// registration does not change it.
        /// </summary>
        public bool IsDemo { get; set; } = false;

        public RegisterPage()
        {
            IsDemo = (Settings.LiveAppStatus == "demo");

            // The navigation bar is hidden during construction and shown again in OnAppearing.
            NavigationPage.SetHasNavigationBar(this, false);
            // Set before InitializeComponent so the XAML bindings resolve against this page's
            // properties.
            BindingContext = this;

            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            NavigationPage.SetHasNavigationBar(this, true);
        }

        async void RegisterButton_Clicked(System.Object sender, System.EventArgs e)
        {
            //Businessrule: Eğer butona tıklamadan önce bir işlem devam ediyorsa çık.
            if (IsBusy) return;

            try
            {
                // Set inside the try so the finally block resets it even when an alert path
                // throws.
                IsBusy = true;


                LoginServices ls = new LoginServices();
                // When RegisterAsync returns false, nothing is shown, the page stays open, and
                // IsBusy is reset.
                if (await ls.RegisterAsync(Name, LastName, Password))
                {
                    //Businessrule: kayıt işlemi başarılı ise kullanıcı bilgilendirilir
                    string message = translate.ValueFromAppResource("RegisterRecordSuccess")
                        .Replace("{FAMILY_CODE}", Settings.FamilyCode)
                        .Replace("{PASSWORD}", Settings.Password);

                    // The placeholders are filled from Settings after RegisterAsync, not from the
                    // typed Password field.
                    await DisplayAlert(translate.ValueFromAppResource("Information"), message, translate.ValueFromAppResource("OK"));

                    //Register başarılı cachelenen dil bilgisini al.
                    await LanguageManager.Instance.LoadFromCache();


                    // businessrule: internete erişim varsa sunucu durumunu sorgula
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        //sunucu status sorgusu
                        string liveAppStatus = await ServiceHelper.CmosHttpGet("GetLiveAppStatus");
                        // Saved before the maintenance check, so the status persists even if the
                        // app exits right after.
                        Settings.LiveAppStatus = liveAppStatus;
                        if (liveAppStatus == "maintenance")
                        {
                            await DisplayAlert(translate.ValueFromAppResource("Warning"), translate.ValueFromAppResource("MessageMaintenance"), translate.ValueFromAppResource("OK"));
                            System.Environment.Exit(0);
                        }
                    }

                    //businessrule: internete erişim yoksa ve daha önce offline ulaşıldıysa bilgi mesajı göster
                    else if (Settings.WorksOffline)
                    {
                        // businessrule: eğer kayit olduysa ve son online olmadan 5 gun gectiyse
                        if (!string.IsNullOrEmpty(Settings.FamilyCode))
                        {
                            // Example: if LastOnline was six days ago, it is earlier than now
                            // minus five days, so the app exits. Four days ago falls through to
                            // the offline warning.
                            if (Settings.LastOnline < DateTime.UtcNow.AddDays(-5))
                            {
                                await DisplayAlert(translate.ValueFromAppResource("Warning"), translate.ValueFromAppResource("MessageConnection"), translate.ValueFromAppResource("OK"));
                                // With an empty FamilyCode, the five-day check is skipped and only
                                // the offline warning is shown.
                                System.Environment.Exit(0);
                            }
                        }
                        // offline uyarisi
                        await DisplayAlert(translate.ValueFromAppResource("Warning"), translate.ValueFromAppResource("MessageOffline"), translate.ValueFromAppResource("OK"));
                    }

                    //businessrule: internete erişim yoksa ve daha önce hiç online olmadıysa hata fırlat.
                    else
                    {
                        // The catch below shows the no-connection error; the user stays on this
                        // page.
                        throw new ArgumentException();
                    }


                    //businessrule: Kullanıcı termsleri kabul etmediyse ve app sürüm olarak katılımcılar için kabul edilmiş termler isteniyorsa kabul ettirilir. 
                    if (!Settings.AcceptedTerms && Settings.UsersShouldAcceptTerms)
                    {
                        // Replacing MainPage with a new NavigationPage drops the registration
                        // page, so back navigation cannot return to it.
                        Application.Current.MainPage = new NavigationPage(new AcceptTermPage());
                    }
                    else
                    {
                        Application.Current.MainPage = new NavigationPage(new MainPage());
                    }

                }
            }
            catch (ArgumentException)
            {
                // Any ArgumentException raised inside the try ends here with the same internet
                // error message, not only the one thrown for a missing connection.
                await DisplayAlert(translate.ValueFromAppResource("Error"), translate.ValueFromAppResource("MessageInternetError"), translate.ValueFromAppResource("OK"));
            }
            finally
            {
                // Resetting here lets a later click run again when registration fails or the
                // offline path throws.
                IsBusy = false;
            }

        }
    }
}
