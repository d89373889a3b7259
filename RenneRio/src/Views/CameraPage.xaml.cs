using System;
using System.IO;
using System.Linq;
using RenneRio.ViewModels;
using BrivoRia.Models;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


// https://blog.xamarin.com/working-with-images-in-xamarin-forms/

namespace RenneRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CameraPage : ContentPage
    {
        /// <summary>
        /// Set once in the constructor; its localized strings feed every alert on this page, so it
        /// must exist before any button handler runs.
        /// </summary>
        private CamaraViewModel viewmodel;

        public CameraPage(Basket basket)
        {
            InitializeComponent();
            // The view model gets this page's Navigation and ImageGrid so it can lay out
            // thumbnails and navigate itself; it doubles as the BindingContext for titles, IsBusy
            // and ProgressText.
            BindingContext = viewmodel = new CamaraViewModel(this.Navigation, this.ImageGrid, basket);
        }

        /// <summary>
        /// Starts the camera app and gets the Image from it
        /// </summary>
        private async void Take_Photo(object sender, EventArgs e)
        {
            // An async void handler has no caller to catch errors, so any exception escaping here
            // would go unobserved; the catch turns it into an alert.
            try
            {
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await DisplayAlert(viewmodel.noCamera, viewmodel.cameraPage_noCameraError, viewmodel.ok);

                    return;
                }

                // A fixed name is given, so the plugin decides how repeat shots avoid clashing in
                // the Images directory.
                var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = "Images",
                    Name = "test.jpg",
                    PhotoSize = PhotoSize.MaxWidthHeight, // Resizes the Image using MaxWidthHeight
                    MaxWidthHeight = 1200, // Resizes the Image with aspect ratio up to this size
                    CompressionQuality = 85, // Compresses with a quality from 1 to 100
                    SaveMetaData = true
                });

                // A null file means the user cancelled the camera or picker, which is not an
                // error.
                if (file == null)
                     return;

                viewmodel.AddImage(file);
            }
            catch (Exception ex)
            {
                await DisplayAlert(viewmodel.error, ex.Message, viewmodel.ok);
            }
        }

        /// <summary>
        /// Opens gallery to pick a Photo and gets the Image back
        /// </summary>
        private async void Select_Photo(object sender, EventArgs e)
        {
            try
            {
                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await DisplayAlert(viewmodel.error, viewmodel.cameraPage_noPropertyError, viewmodel.ok);
                    return;
                }

                var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                {
                    PhotoSize = PhotoSize.MaxWidthHeight, // Resizes the Image using MaxWidthHeight
                    MaxWidthHeight = 1200, // Resizes the Image with aspect ratio up to this size
                    CompressionQuality = 85, // Compresses with a quality from 1 to 100
                    SaveMetaData = true
                });

                if (file == null)
                    return;

                viewmodel.AddImage(file);
            }
            catch (Exception ex)
            {
                await DisplayAlert(viewmodel.error, ex.Message, viewmodel.ok);
            }
        }

        /// <summary>
        /// A receipt too long for one photo is taken in several shots on the long receipt page.
        /// </summary>
        private async void Long_Voucher(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Diary.LongPhotoPage(viewmodel._basket));
        }

        /// <summary>
        /// Sends the basket data as well as the images to the server
        /// </summary>
        private async void Send_Photos(object sender, EventArgs e)
        {
            // No try/catch here, so any failure from SendBasketAsync escapes this async void
            // handler unhandled.
            await viewmodel.SendBasketAsync();          
        }
    }
}
