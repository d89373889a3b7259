/*
 * Lets the user attach photos to a survey, either by taking them with the camera or by picking
 * them from the gallery, and then upload them. The button handlers check what the device supports
 * through CrossMedia and hand each resulting file to the view model, which is bound to the image
 * grid. Failures are reported in an alert. Selecting an image in the list removes it. After a
 * successful upload the page shows a confirmation and pops itself off the navigation stack.
 */
using System;
using RenneRio.Models;
using RenneRio.ViewModels;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenneRio.Services;

namespace RenneRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    // ReSharper disable once RedundantExtendsListEntry
    public partial class CameraProductPage : ContentPage
    {
        private CameraProductPageViewModel _viewModel;
        private readonly Models.Survey _survey;

        #region Language Support Props
        /// <summary>
        /// Each text property is read from LanguageManager on every get, and a missing key becomes
        /// an empty string so bindings never receive null.
        /// </summary>
        public string cameraProduct_contentPage_title => LanguageManager.Instance.GetValue("cameraProduct_contentPage_title") ?? "";
        public string cameraProduct_button_takePhoto => LanguageManager.Instance.GetValue("cameraProduct_button_takePhoto") ?? "";
        public string cameraProduct_button_chooseGallery => LanguageManager.Instance.GetValue("cameraProduct_button_chooseGallery") ?? "";
        public string cameraProduct_button_OK => LanguageManager.Instance.GetValue("cameraProduct_button_OK") ?? "";
        public string loadingSuccess => LanguageManager.Instance.GetValue("loadingSuccess") ?? "";
        public string error => LanguageManager.Instance.GetValue("error") ?? "";
        public string noCamera => LanguageManager.Instance.GetValue("noCamera") ?? "";
        public string ok => LanguageManager.Instance.GetValue("ok") ?? "";
        public string cameraProductPage_noCameraError => LanguageManager.Instance.GetValue("cameraProductPage_noCameraError") ?? "";
        public string cameraProductPage_noPropertyError => LanguageManager.Instance.GetValue("cameraProductPage_noPropertyError") ?? "";
        public string cameraProductPage_loadingSuccess => LanguageManager.Instance.GetValue("cameraProductPage_loadingSuccess") ?? "";

        /// <summary>
        /// Picks the layout direction for bindings from the current language.
        /// </summary>
        public FlowDirection rightToLeft => LanguageManager.Instance.IsRightToLeft()
            ? FlowDirection.RightToLeft
            : FlowDirection.LeftToRight;
        #endregion

        public CameraProductPage(Models.Survey survey)
        {
            _survey = survey;
            // InitializeComponent must run before the view model is built, because the XAML-named
            // ImageGrid is only assigned there.
            InitializeComponent();
            BindingContext = _viewModel =
                new CameraProductPageViewModel(Navigation, ImageGrid, survey);
        }

        /// <summary>
        /// This is an async void event handler, so the try block turns any exception from the media
        /// plugin into an alert instead of letting it escape the handler.
        /// </summary>
        private async void Take_Photo(object sender, EventArgs e)
        {
            try
            {
                // Capture needs both a camera and photo-taking support.
                if (!CrossMedia.Current.IsCameraAvailable ||
                    !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await DisplayAlert(noCamera, cameraProductPage_noCameraError, ok);
                    return;
                }

                // The longer side is scaled to at most 1200 pixels, so a 4000x3000 photo becomes
                // 1200x900, saved as JPEG at quality 85 under a fixed name.
                var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = "Images",
                    Name = "test.jpg",
                    PhotoSize = PhotoSize.MaxWidthHeight,
                    MaxWidthHeight = 1200,
                    CompressionQuality = 85
                });

                // A null file means the user cancelled, so nothing is added.
                if (file == null)
                    return;

                _viewModel.AddImage(file);
            }
            catch (Exception exception)
            {
                await DisplayAlert(error, exception.Message, ok);
            }
        }

        private async void Select_Photo(object sender, EventArgs e)
        {
            try
            {
                // When the gallery is unsupported, the no-property error text is shown.
                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await DisplayAlert(error, cameraProductPage_noPropertyError, ok);
                    return;
                }

                // The photo is picked without size or quality options.
                var file = await CrossMedia.Current.PickPhotoAsync();

                if (file == null)
                    return;

                _viewModel.AddImage(file);
            }
            catch (Exception exception)
            {
                await DisplayAlert(error, exception.Message, ok);
            }
        }

        private async void Send_Photos(object sender, EventArgs e)
        {
            // A failed upload has shown its error and keeps the page open.
            if (!await _viewModel.SendPhotosAsync())
                return;
            // The confirmation is awaited, so the page closes only after the user dismisses it.
            await DisplayAlert(loadingSuccess, cameraProductPage_loadingSuccess, ok);
            await Navigation.PopAsync();
        }

        private void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            // Only Image items are removed; a null selection or any other item type is ignored.
            if (!(args.SelectedItem is Image image))
                return;

            _viewModel.DeleteImage(image);
        }
    }
}
