/*
 * Collects photos for a basket, shows them as removable thumbnails, uploads them and then sends
 * the basket. Images and MediaFileList are parallel lists: AddImage appends to both, OnPhotoTapped
 * removes the same index from both, and RenderImageGrid then rebuilds the grid from Images.
 * SendBasketAsync uploads the files, and SaveBasketAsync turns the upload reply into the basket's
 * Photos, sends the basket and closes the page on success. IsBusy keeps a second send from
 * starting while one is running.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using RenneRio.Helpers;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using BrivoRia.Models;
using Newtonsoft.Json;
using BrivoRia.Models.Responses;
using RenneRio.Services;
using System.Threading.Tasks;

namespace RenneRio.ViewModels
{
    public class CamaraViewModel : BaseViewModel
    {
        public string delete { get { return LanguageManager.Instance.GetValue("delete") ?? ""; } }
        public string error { get { return LanguageManager.Instance.GetValue("error") ?? ""; } }
        public string yes { get { return LanguageManager.Instance.GetValue("yes") ?? ""; } }
        public string no { get { return LanguageManager.Instance.GetValue("no") ?? ""; } }
        public string ok { get { return LanguageManager.Instance.GetValue("ok") ?? ""; } }
        public string cameraViewModel_question { get { return LanguageManager.Instance.GetValue("cameraViewModel_question") ?? ""; } }
        public string cameraViewModel_voucherPhoto { get { return LanguageManager.Instance.GetValue("cameraViewModel_voucherPhoto") ?? ""; } }
        public string cameraViewModel_loadingError { get { return LanguageManager.Instance.GetValue("cameraViewModel_loadingError") ?? ""; } }
        public string cameraViewModel_progressText { get { return LanguageManager.Instance.GetValue("cameraViewModel_progressText") ?? ""; } }
        public string cameraViewModel_progressResult { get { return LanguageManager.Instance.GetValue("cameraViewModel_progressResult") ?? ""; } }
        public string camera_contentpage_title { get { return LanguageManager.Instance.GetValue("camera_contentpage_title") ?? ""; } }
        public string camera_button_takePhoto { get { return LanguageManager.Instance.GetValue("camera_button_takePhoto") ?? ""; } }
        public string camera_button_chooseGallery { get { return LanguageManager.Instance.GetValue("camera_button_chooseGallery") ?? ""; } }
        public string camera_button_finishAndSend { get { return LanguageManager.Instance.GetValue("camera_button_finishAndSend") ?? ""; } }
        public string noCamera { get { return LanguageManager.Instance.GetValue("noCamera") ?? ""; } }
        public string cameraPage_noCameraError { get { return LanguageManager.Instance.GetValue("cameraPage_noCameraError") ?? ""; } }
        public string cameraPage_noPropertyError { get { return LanguageManager.Instance.GetValue("cameraPage_noPropertyError") ?? ""; } }
        public string cameraPage_delete { get { return LanguageManager.Instance.GetValue("cameraPage_delete") ?? ""; } }
        public string voucherSelection_longVoucher { get { return LanguageManager.Instance.GetValue("voucherSelection_longVoucher") ?? ""; } }
        public INavigation _Navigation { get; set; }
        public ObservableCollection<Image> Images { get; set; }
        /// <summary>
        /// Holds the picked files in the same order as Images, so index i of one list matches index
        /// i of the other.
        /// </summary>
        protected List<MediaFile> MediaFileList { get; set; }
        public Grid _ImageGrid { get; set; }
        public Basket _basket { get; set; }
        private double _Progress = 0;
        public double Progress { get { return _Progress; } set { SetProperty(ref _Progress, value); } }
        private string _ProgressText = "";
        public string ProgressText { get { return _ProgressText; } set { SetProperty(ref _ProgressText, value); } }

        /// <summary>
        /// The next grid cell used by RenderImageGrid, reset at the start of each render.
        /// </summary>
        public int Row { get; set; } = 0;
        public int Column { get; set; } = 0;

        public CamaraViewModel(INavigation navigation, Grid ImageGrid, Basket basket)
        {
            _Navigation = navigation;
            _basket = basket;
            // The basket's bills are replaced with an empty collection whenever this view model is
            // created.
            _basket.Bills = new ObservableCollection<Bill>();
            Images = new ObservableCollection<Image>();
            _ImageGrid = ImageGrid;
            MediaFileList = new List<MediaFile>();
        }


        public void AddImage(MediaFile file)
        {

            // The factory calls file.GetStream each time the image source is loaded.
            var source = ImageSource.FromStream(() =>
            {
                return file.GetStream();
            });
            var i = new Image { Source = source, WidthRequest = 100, HeightRequest = 100, Aspect = Aspect.AspectFill };
            Images.Add(i);
            MediaFileList.Add(file);


            RenderImageGrid();
        }
        private void RenderImageGrid()
        {
            // Rebuilds the whole grid with three tiles per row. With five images the (column, row)
            // cells are (0,0), (1,0), (2,0), (0,1) and (1,1).
            this.Column = 0;
            this.Row = 0;
            _ImageGrid.Children.Clear();

            // One recognizer is shared by every tile, so the sender tells OnPhotoTapped which tile
            // was tapped.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += OnPhotoTapped;
            foreach (var image in this.Images)
            {
                // Children[0] must stay the Image, because OnPhotoTapped casts it to find the
                // photo to delete.
                var content = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Children = { image, new Label { Text = cameraPage_delete,HorizontalTextAlignment=TextAlignment.Center, Margin = 5, BackgroundColor = Color.DarkRed,TextColor=Color.WhiteSmoke} }
                };

                content.GestureRecognizers.Add(tapGestureRecognizer);
                _ImageGrid.Children.Add(content, this.Column, this.Row);

                if (this.Column == 2)
                {
                    this.Column = 0;
                    this.Row++;
                    continue;
                }

                this.Column++;
            }
        }
        /// <summary>
        /// Asks for confirmation first. On yes, the image's index is read before Images.Remove so
        /// the file at the same index can be removed from MediaFileList. The grid is then rebuilt
        /// so the remaining tiles close the gap.
        /// </summary>
        private async void OnPhotoTapped(object sender, EventArgs e)
        {
            var selectedItem = (StackLayout)sender;
            bool answer = await Application.Current.MainPage.DisplayAlert(delete, cameraViewModel_question, yes, no);
            if (answer)
            {
                _ImageGrid.Children.Remove(selectedItem);
                var item = (Image)selectedItem.Children[0];
                var imgIndex =Images.IndexOf(item);
                Images.Remove(item);
                MediaFileList.Remove(MediaFileList[imgIndex]);
                RenderImageGrid();
            }
        }
        /// <summary>
        /// Returns at once if a send is already running. With no photos it shows an error and
        /// clears IsBusy; otherwise it uploads the files and hands the reply to SaveBasketAsync.
        /// Any exception from the upload or the save clears IsBusy and shows the loading error.
        /// </summary>
        public async Task SendBasketAsync()
        {
            if (IsBusy)
                return;

            IsBusy = true;


            if (MediaFileList.Count == 0)
            {
                await Application.Current.MainPage.DisplayAlert(error, cameraViewModel_voucherPhoto, ok);
                IsBusy = false;
                return;
            }

            try
            {
                ProgressText = cameraViewModel_progressText;
                var res = await ServiceHelper.CmosFileHttp("File?mode=upload&path=/", MediaFileList);
                await SaveBasketAsync(res);
            }
            catch (Exception)
            {
                IsBusy = false;
                await Application.Current.MainPage.DisplayAlert(error, cameraViewModel_loadingError, ok);
            }
        }
        /// <summary>
        /// Reads the upload reply and replaces the basket's Photos with one File per uploaded item,
        /// using that item's path as MediaUrl, then sends the basket. IsBusy is cleared either way,
        /// but the page is popped only if the send reports success. On false it stays open with no
        /// message.
        /// </summary>
        private async Task SaveBasketAsync(string resstr)
        {
            var res = JsonConvert.DeserializeObject<UploadFileResponse>(resstr);
            var files = res.Data;
            _basket.Photos = new List<File>();
            foreach (var file in files)
            {
                _basket.Photos.Add(new File() { MediaUrl = file.Attributes.Path });
            }

            ProgressText = cameraViewModel_progressResult;

            var bs = new BasketServices();
            var basketSent = await bs.SendBasketAsync(_basket);

            IsBusy = false;
            if (basketSent)
            {
                await _Navigation.PopAsync();
            }
        }


    }
}
