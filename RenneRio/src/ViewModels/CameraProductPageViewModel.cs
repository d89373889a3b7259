/*
 * Shows a survey's photos as 100x100 thumbnails in a three-column grid, lets the user delete one
 * by tapping it, and uploads the files that remain. The constructor runs each of the survey's
 * media files through AddImage, which keeps Images and MediaFileList aligned by index and moves
 * the Row/Column cursor on. OnPhotoTapped relies on that alignment to drop the matching file.
 * SendPhotosAsync uploads MediaFileList, then SaveProjectFilesAsync turns the paths the server
 * returns into ProjectFile records and posts them. IsBusy blocks a second send while one is
 * running and is cleared on both success and failure.
 */
using BrivoRia.Models;
using BrivoRia.Models.Responses;
using RenneRio.Helpers;
using RenneRio.Models;
using RenneRio.Services;
using Newtonsoft.Json;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RenneRio.ViewModels
{

    public class CameraProductPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Each label is looked up on every read, and a missing key yields an empty string rather
        /// than null.
        /// </summary>
        public string delete { get => LanguageManager.Instance.GetValue("delete") ?? ""; }
        public string error { get => LanguageManager.Instance.GetValue("error") ?? ""; }
        public string yes { get => LanguageManager.Instance.GetValue("yes") ?? ""; }
        public string no { get => LanguageManager.Instance.GetValue("no") ?? ""; }
        public string ok { get => LanguageManager.Instance.GetValue("ok") ?? ""; }
        public string cameraProductPageViewModel_question { get => LanguageManager.Instance.GetValue("cameraProductPageViewModel_question") ?? ""; }
        public string cameraProductPageViewModel_loadingError { get => LanguageManager.Instance.GetValue("cameraProductPageViewModel_loadingError") ?? ""; }
        public string cameraProductPageViewModel_progressText { get => LanguageManager.Instance.GetValue("cameraProductPageViewModel_progressText") ?? ""; }
        public string cameraProductPageViewModel_progressResult { get => LanguageManager.Instance.GetValue("cameraProductPageViewModel_progressResult") ?? ""; }

        /// <summary>
        /// Grid cell for the next thumbnail; AddImage fills columns 0 to 2 and then wraps to the
        /// next row.
        /// </summary>
        public int Row
        {
            get; set;
        } = 0;
        public int Column
        {
            get; set;
        } = 0;


        private double _Progress = 0;
        public double Progress
        {
            get { return _Progress; }
            set { SetProperty(ref _Progress, value); }
        }

        private string _ProgressText = "";
        public string ProgressText
        {
            get { return _ProgressText; }
            set { SetProperty(ref _ProgressText, value); }
        }

        public INavigation _Navigation
        {
            get; set;
        }
        /// <summary>
        /// Images and MediaFileList are parallel: the file at index i is the one shown by the image
        /// at index i, and OnPhotoTapped depends on this.
        /// </summary>
        public ObservableCollection<Image> Images { get; set; }
        public List<MediaFile> MediaFileList { get; set; }

        public Grid _ImageGrid { get; set; }
        public Survey _survey { get; set; }
        /// <summary>
        /// The survey's files are added in order into this view model's own new list, so thumbnails
        /// fill the grid from the top-left cell and removals here leave the survey's list
        /// untouched.
        /// </summary>
        public CameraProductPageViewModel(INavigation navigation, Grid ImageGrid, Survey survey)
        {
            _Navigation = navigation;
            _survey = survey;
            Images = new ObservableCollection<Image>();
            _ImageGrid = ImageGrid;
            MediaFileList = new List<MediaFile>();
            foreach (var item in survey.MediaFileList)
            {
                AddImage(item);
            }
        }
        public void AddImage(MediaFile file)
        {
            var image = new Image
            {
                Source = ImageSource.FromStream(() =>
                {
                    // The factory runs whenever the source is loaded, opening a fresh stream from
                    // the media file each time.
                    return file.GetStream();
                }),
                WidthRequest = 100,
                HeightRequest = 100,
                Aspect = Aspect.AspectFill
            };
            var tap = new TapGestureRecognizer();
            // The handler is attached to the wrapping stack rather than the image, so
            // OnPhotoTapped receives the StackLayout as sender.
            tap.Tapped += OnPhotoTapped;
            Images.Add(image);
            MediaFileList.Add(file);


            var stack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            stack.Children.Add(image);
            stack.GestureRecognizers.Add(tap);
            _ImageGrid.Children.Add(stack, Column, Row);
            // Example: with Column 2 and Row 0 the image goes to cell (2,0) and the cursor moves
            // to (0,1), so the fourth image starts the second row.
            if (Column == 2)
            {
                Column = 0;
                Row += 1;
            }
            else
            {
                Column += 1;
            }

        }
        /// <summary>
        /// Asks for confirmation, then removes the tapped cell from the grid along with its image
        /// and file.
        /// </summary>
        private async void OnPhotoTapped(object sender, EventArgs e)
        {
            var selectedItem = (StackLayout)sender;
            bool answer = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(delete, cameraProductPageViewModel_question, yes, no);
            if (answer)
            {
                _ImageGrid.Children.Remove(selectedItem);
                // The stack holds only the image, so child 0 is the thumbnail added in AddImage.
                var currentImage = (Image)selectedItem.Children[0];
                // The index is taken before the image leaves Images, so it still points at the
                // matching file; if the image isn't found, the bounds check leaves MediaFileList
                // unchanged.
                var index = Images.IndexOf(currentImage);
                if (index >= 0 && index < MediaFileList.Count)
                    MediaFileList.RemoveAt(index);
                Images.Remove(currentImage);
            }

        }
        /// <summary>
        /// Removes the image from Images only; MediaFileList and the grid are left as they are.
        /// </summary>
        public void DeleteImage(Image image)
        {
            Images.Remove(image);
        }
        public async Task<bool> SendPhotosAsync()
        {
            // A call made while a send is running returns false at once without uploading.
            if (IsBusy)
                return false;

            IsBusy = true;

            try
            {
                ProgressText = cameraProductPageViewModel_progressText;

                // Files go into a folder named after the person code; SaveProjectFilesAsync then
                // registers the paths the server returns.
                var res = await ServiceHelper.CmosFileHttp($"File?mode=upload&path=/{_survey.PersonCode}", MediaFileList, null);
                return await SaveProjectFilesAsync(res);
            }
            catch (Exception ex)
            {
                // A failed upload or an unreadable response thrown from SaveProjectFilesAsync
                // lands here, clearing IsBusy before the alert is shown.
                IsBusy = false;
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(error, cameraProductPageViewModel_loadingError, ok);
                return false;
            }


        }
        /// <summary>
        /// Builds one ProjectFile per uploaded file, tagging each with the survey's project, person
        /// code and Week.Week value, and posts the whole list as one JSON array. It returns true
        /// and clears IsBusy only after that post succeeds.
        /// </summary>
        private async Task<bool> SaveProjectFilesAsync(string resstr)
        {
            var res = JsonConvert.DeserializeObject<UploadFileResponse>(resstr);
            var files = res.Data;
            List<ProjectFile> projectFiles = new List<ProjectFile>();
            // A missing Data list in the response throws here, and that is caught by
            // SendPhotosAsync.
            foreach (var item in files)
            {
                var newFile = new ProjectFile
                {
                    MediaUrl = item.Attributes.Path,                    
                    Project = _survey.Project,
                    PersonCode = _survey.PersonCode,
                    Week = _survey.Week.Week
                };
                projectFiles.Add(newFile);
            }
            ProgressText = cameraProductPageViewModel_progressResult;
            try
            {
                await ServiceHelper.CmosHttpPost("ProjectFile", JsonConvert.SerializeObject(projectFiles));
            }
            catch (Exception ex)
            {
                // A failed post is reported here, so SendPhotosAsync receives false rather than an
                // exception.
                IsBusy = false;
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(error, cameraProductPageViewModel_loadingError, ok);
                return false;
            }
            IsBusy = false;
            return true;
        }
    }
}
