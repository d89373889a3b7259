/*
 * Lets the user take or pick photos for one survey question and passes them to
 * SurveyCameraViewModel, which receives the page's Navigation and ImageGrid and so handles layout
 * and navigation itself. Both photo handlers check Plugin.Media support first, then ask for an
 * image at most 1200 pixels wide or high at quality 85. They hide the exImage placeholder and then
 * call AddImage. Send_Photos hands everything to the view model.
 */
using RenneRio.Models;
using RenneRio.ViewModels;
using BrivoRia.Shared.Models;
using Plugin.Media;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneRio.Views.Survey
{
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class SurveyCameraPage : ContentPage
    {
        /// <summary>
        /// Holds the same instance as BindingContext, so the XAML bindings and these handlers share
        /// one state.
        /// </summary>
        SurveyCameraViewModel viewmodel;

        public bool IsImageSelection { get; set; }
        public SurveyCameraPage(SurveyQuestion survey, Project project, KeyValuePair<string, string> personCode)
        {
            InitializeComponent();

            BindingContext = viewmodel = new SurveyCameraViewModel(Navigation, ImageGrid, survey, project, personCode);
        }

        async void Take_Photo(object sender, EventArgs e)
        {
            try
            {
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    // The alert texts come from view model fields rather than literals.
                    await DisplayAlert(viewmodel.noCamera, viewmodel.cameraPage_noCameraError, viewmodel.ok);
                    return;
                }

                var file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions()
                {
                    Directory = "Images",
                    Name = "test.jpg",
                    PhotoSize = Plugin.Media.Abstractions.PhotoSize.MaxWidthHeight,
                    MaxWidthHeight = 1200,
                    CompressionQuality = 85,
                    SaveMetaData = true
                });

                // The plugin returns null when the user cancels, which leaves the page unchanged.
                if (file == null)
                    return;

                // The placeholder is hidden only once a file exists, so cancelling keeps it
                // visible.
                exImage.IsEnabled = false;
                exImage.IsVisible = false;
                viewmodel.AddImage(file);

            }
            catch (Exception ex)
            {
                // Any exception from capture or AddImage becomes an alert instead of leaving the
                // async void handler.
                await DisplayAlert(viewmodel.error, ex.Message, viewmodel.ok);
            }

        }

        async void Select_Photo(object sender, EventArgs e)
        {
            try
            {

                // Picking checks only gallery support, so it works on devices without a camera.
                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await DisplayAlert(viewmodel.error, viewmodel.cameraPage_noPropertyError, viewmodel.ok);
                    return;
                }

                var file = await CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions()
                {
                    PhotoSize = Plugin.Media.Abstractions.PhotoSize.MaxWidthHeight,
                    MaxWidthHeight = 1200,
                    CompressionQuality = 85,
                    SaveMetaData = true
                });

                if (file == null)
                    return;

                exImage.IsEnabled = false;
                exImage.IsVisible = false;
                viewmodel.AddImage(file);
            }
            catch (Exception ex)
            {
                await DisplayAlert(viewmodel.error, ex.Message, viewmodel.ok);
            }
        }

        /// <summary>
        /// Not wrapped in try/catch, so an exception thrown by SendPhotosAsync escapes this async
        /// void handler.
        /// </summary>
        async void Send_Photos(object sender, EventArgs e)
        {
            await viewmodel.SendPhotosAsync();           
        }

    }
}
