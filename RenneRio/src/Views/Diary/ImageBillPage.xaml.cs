/*
 * Shows the stored images for one Week and opens a zoomable photo browser on a tapped image. Each
 * appearance reloads ImageList from ImageService, using the upper-cased Settings.FamilyCode and
 * the week given to the constructor. Tapping an item turns the list into PhotoBrowser photos
 * titled by creation time, and the browser opens at the tapped item's position.
 */
using BrivoRia.Shared.Models;
using RenneRio.Helpers;
using RenneRio.Services;
using Stormlion.PhotoBrowser;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace RenneRio.Views.Diary
{
    public partial class ImageBillPage : ContentPage
    {
        public string billList_button_back { get => LanguageManager.Instance.GetValue("billList_button_back") ?? ""; }
        public string imageBillPage_Title { get => LanguageManager.Instance.GetValue("imageBillPage_Title") ?? ""; }
        List<Photo> zoomImage = new List<Photo>();
        List<BrivoRia.Models.File> _images = new List<BrivoRia.Models.File>();

        /// <summary>
        /// Only assigning a whole new list raises the ImageList notification that refreshes the
        /// bound view; changing the current list in place does not.
        /// </summary>
        public List<BrivoRia.Models.File> ImageList
        {
            get
            {
                return _images;
            }
            set
            {
                _images = value;
                OnPropertyChanged("ImageList");
            }
        }

        public Week _week { get; set; }

        /// <summary>
        /// The week is stored before InitializeComponent, and BindingContext is the page itself, so
        /// the XAML binds to the labels and to ImageList.
        /// </summary>
        public ImageBillPage(Week week)
        {
            _week = week;
            InitializeComponent();
            BindingContext = this;

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            GetImage();
        }

        /// <summary>
        /// Because this is async void, OnAppearing does not wait for it, and the previous list
        /// stays on screen until the awaited result replaces ImageList.
        /// </summary>
        public async void GetImage()
        {
            ImageService imageService = new ImageService();
            ImageList = await imageService.GetImageAsync(Settings.FamilyCode.ToUpper(), _week);
        }


        private async void Go_Back(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private void ListOnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // StartIndex below is this item's position in ImageList: tapping the third file, for
            // example, opens the browser at index 2.
            var item = (BrivoRia.Models.File)e.SelectedItem;
            zoomImage.Clear();
            foreach (BrivoRia.Models.File file in ImageList)
            {
                // zoomImage is refilled from the current ImageList on each tap, so a list reloaded
                // on a later appearance leaves no stale photo; a URL already added is skipped to
                // avoid duplicates.
                if (!zoomImage.Any(c => c.URL == file.MediaUrl))
                {
                    zoomImage.Add(new Photo { Title = file.CreatedAt.ToString(), URL = file.MediaUrl });
                }
            }


            var browser = new PhotoBrowser
            {
                Photos = zoomImage,
                ActionButtonPressed = index =>
                {
                    System.Diagnostics.Debug.WriteLine($"Clicked {index}");
                    PhotoBrowser.Close();
                },
                EnableGrid = true,
                StartIndex = ImageList.IndexOf(item)
            };

            browser.Show();
        }

    }
}
