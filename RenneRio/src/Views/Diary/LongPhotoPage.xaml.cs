/*
 * Collects photos for a basket. The page passes its navigation, its ImageList control and the
 * basket to a view model, which holds the image collection and sends it. Photos arrive in two
 * ways: from the gallery picker, which adds them through the view model, or from a camera page
 * that is handed the view model's ImageData collection. Tapping an image in the list removes it.
 * Failures are shown as an alert, using text from the view model.
 */
using BrivoRia.Models;
using RenneRio.Models;
using RenneRio.Services;
using RenneRio.ViewModels;
using Plugin.Media;
using System;
using System.Collections.Generic;





using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace RenneRio.Views.Diary
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LongPhotoPage : ContentPage
    {
        /// <summary>
        /// The same instance is the BindingContext, so the handlers and the bindings share its
        /// state.
        /// </summary>
        LongPhotoViewModel viewmodel;
        public Basket _basket { get; set; }
       
        public string path { get; set; }

        public LongPhotoPage(Basket basket)
        {
            _basket = basket;
            InitializeComponent();
            // This runs after InitializeComponent, because ImageList is only created there.
            BindingContext = viewmodel = new LongPhotoViewModel(Navigation, ImageList, basket);


        }

        private async void Take_Photo(object sender, EventArgs e)
        {

            
            try
            {
          

                    // The camera page receives the view model's ImageData collection rather than
                    // the basket.
                    await Navigation.PushAsync(new CustomCameraPage(viewmodel.ImageData));
                

            }
            catch (Exception ex)
            {
                // Clears the busy flag so that a failure does not leave the page marked busy.
                viewmodel.IsBusy = false;
                await DisplayAlert(viewmodel.error, ex.Message, viewmodel.ok);
            }


        }
        private async void Select_Photo(object sender, EventArgs e)
        {
            try
            {

                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await DisplayAlert(viewmodel.error, viewmodel.cameraPage_noPropertyError, viewmodel.ok);
                  
                }
                else
                {

                    // The picker scales the photo so its longer side is at most 1200 pixels, for
                    // example 2400x1800 becomes 1200x900. It saves at quality 85 and keeps the
                    // metadata.
                    var file = await CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions
                    {
                        PhotoSize = Plugin.Media.Abstractions.PhotoSize.MaxWidthHeight,
                        MaxWidthHeight = 1200,
                        CompressionQuality = 85,
                        SaveMetaData = true
                    });

                    // The picker returns null when the user cancels, so nothing is added in that
                    // case.
                    if (file != null)
                    {
                        await viewmodel.AddImageAsync(file);
                       viewmodel.IsBusy = false;
                    }
                }
            }
            catch (Exception ex)
            {
                viewmodel.IsBusy = false;
                await DisplayAlert(viewmodel.error, ex.Message, viewmodel.ok);
            }
        }

        private async void Short_Voucher(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new CameraPage(_basket));
        }

        private async void Send_Photos(object sender, EventArgs e)
        {

            await viewmodel.SendBasketAsync();
        }

        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Selection can change to null, for example after the selected item is removed below.
            if (e.SelectedItem == null)
                return;
            ImageRes image = (ImageRes)e.SelectedItem;

            // A single tap deletes the image, with no confirmation.
            viewmodel.ImageData.Remove(image);
        }
    }
}
