/*
 * View model for a survey question answered with photos. Each picked MediaFile becomes a thumbnail
 * in a three-column grid, and tapping a thumbnail asks whether to delete it. SendPhotosAsync
 * uploads all files, then SaveSurveyFilesAsync registers the returned paths, writes them into the
 * answer as comma-joined text and pops the page. Images and MediaFileList are parallel lists: the
 * same index holds the same photo, and add and delete change both. IsBusy keeps a second send from
 * starting while one is running.
 */
using BrivoRia.Models.Responses;
using BrivoRia.Shared.Models;
using BrivoRia.Shared.Models.Requests;
using RenneRio.Helpers;
using RenneRio.Models;
using RenneRio.Services;
using Newtonsoft.Json;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RenneRio.ViewModels
{
    class SurveyCameraViewModel : BaseViewModel
    {
        public KeyValuePair<string, string> _personCode = new KeyValuePair<string, string>();
        /// <summary>
        /// Each localized text property falls back to an empty string when the lookup returns null,
        /// so bound labels and alerts never get null.
        /// </summary>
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
        public string survey_camera_contentpage_title { get { return LanguageManager.Instance.GetValue("survey_camera_contentpage_title") ?? ""; } }
        public string camera_button_takePhoto { get { return LanguageManager.Instance.GetValue("camera_button_takePhoto") ?? ""; } }
        public string camera_button_chooseGallery { get { return LanguageManager.Instance.GetValue("camera_button_chooseGallery") ?? ""; } }
        public string camera_button_finishAndSend { get { return LanguageManager.Instance.GetValue("camera_button_finishAndSend") ?? ""; } }
        public string noCamera { get { return LanguageManager.Instance.GetValue("noCamera") ?? ""; } }
        public string cameraPage_noCameraError { get { return LanguageManager.Instance.GetValue("cameraPage_noCameraError") ?? ""; } }
        public string cameraPage_noPropertyError { get { return LanguageManager.Instance.GetValue("cameraPage_noPropertyError") ?? ""; } }
        public string cameraPage_delete { get { return LanguageManager.Instance.GetValue("cameraPage_delete") ?? ""; } }
        public string takePhoto { get { return LanguageManager.Instance.GetValue("takePhoto") ?? ""; } }
        public string choosePhoto { get { return LanguageManager.Instance.GetValue("choosePhoto") ?? ""; } }
        public string noPhoto { get { return LanguageManager.Instance.GetValue("noPhoto") ?? ""; } }
        public string cancel { get { return LanguageManager.Instance.GetValue("cancel") ?? ""; } }
        public INavigation _Navigation { get; set; }
        /// <summary>
        /// Images written on SurveyCameraPage.
        /// </summary>
        public ObservableCollection<Image> Images { get; set; }
        /// <summary>
        /// Kept in step with Images by index; OnPhotoTapped depends on this to remove the matching
        /// file.
        /// </summary>
        List<MediaFile> MediaFileList { get; set; }
        public Grid _ImageGrid { get; set; }
        private BrivoRia.Shared.Models.Choice firstChoice { get; set; }
        private Question _question { get; set; }
        /// <summary>
        /// Doubles as the list inside the registration request; SaveSurveyFilesAsync clears and
        /// fills it, then reads it back to build the answer.
        /// </summary>
        public List<SurveyFiles> _surveyFiles { get; set; } = new List<SurveyFiles>();
        private SurveyQuestion _survey { get; set; } = new SurveyQuestion();
        private Project _project { get; set; } = new Project();
        public bool IsImageSelection { get; set; }
        /// <summary>
        /// Row and Column are the placement cursor for RenderImageGrid and are reset on every
        /// render.
        /// </summary>
        public int Row { get; set; } = 0;
        public int Column { get; set; } = 0;
        private List<BrivoRia.Shared.Models.Choice> _choices
            = new List<BrivoRia.Shared.Models.Choice>();
        private double _Progress = 0;
        public double Progress
        {
            get => _Progress;
            set
            {
                SetProperty(ref _Progress, value);
            }
        }
        private string _ProgressText = "";
        public string ProgressText
        {
            get => _ProgressText;
            set
            {
                SetProperty(ref _ProgressText, value);
            }
        }
        /// <summary>
        /// The Key of PersonCode goes into both the upload path and the registration request.
        /// </summary>
        public KeyValuePair<string, string> PersonCode
        {
            get { return _personCode; }
            set
            {
                _personCode = value;
                OnPropertyChanged(nameof(PersonCode));
            }
        }
        public string ImageUrl { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="navigation"></param>
        /// <param name="ImageGrid"></param>
        /// <param name="survey"></param>
        /// <param name="project"></param>
        /// <param name="personCode"></param>
        public SurveyCameraViewModel(INavigation navigation, Grid ImageGrid, SurveyQuestion survey, Project project, KeyValuePair<string, string> personCode)
        {
            _Navigation = navigation;
            _survey = survey;
            _project = project;
            PersonCode = personCode;
            Images = new ObservableCollection<Image>();
            _ImageGrid = ImageGrid;
            MediaFileList = new List<MediaFile>();
            _question = _survey.Question.Clone();
            // The first choice of the question sets the mode: a non-empty ImageUrl turns on image
            // selection and exposes that URL.
            firstChoice = _question.Choices.FirstOrDefault();
            if (!string.IsNullOrEmpty(firstChoice.ImageUrl))
            {
                IsImageSelection = true;
                ImageUrl = firstChoice.ImageUrl;

            }
            else
            {
                IsImageSelection = false;
            }
        }
        /// <summary>
        /// Takes the mediaFile and writes it on the image grid.
        /// </summary>
        /// <param name="file"></param>
        public void AddImage(MediaFile file)
        {
            // FromStream takes a factory, so file.GetStream is called when the image loads, not
            // here.
            var image = new Image()
            {
                Source = ImageSource.FromStream(() =>
                {
                    return file.GetStream();
                }),
                WidthRequest = 100,
                HeightRequest = 100,
                Aspect = Aspect.Fill
            };
            Images.Add(image);
            MediaFileList.Add(file);
            // The whole grid is rebuilt after each add rather than placing only the new tile.
            RenderImageGrid();
        }
        /// <summary>
        /// Writes the picture taken from the camera on the grid
        /// </summary>
        private void RenderImageGrid()
        {
            // A full rebuild: the cursor resets and the grid empties, then images are placed in
            // list order.
            Column = 0;
            Row = 0;
            _ImageGrid.Children.Clear();
            var images = Images;
            // One recognizer is shared by every tile; the tapped StackLayout arrives as the
            // sender.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += OnPhotoTapped;
            foreach (var image in images)
            {
                var layout = new StackLayout { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.StartAndExpand };
                layout.Children.Add(image);
                // The label under each image marks the tile for deletion, but a tap anywhere on
                // the tile fires the handler.
                layout.Children.Add(new Label() { Text = cameraPage_delete, HorizontalTextAlignment = TextAlignment.Center, Margin = 5, BackgroundColor = Color.DarkRed, TextColor = Color.WhiteSmoke });
                layout.GestureRecognizers.Add(tapGestureRecognizer);
                _ImageGrid.Children.Add(layout, Column, Row);
                // Three columns per row: five images land at (0,0), (1,0), (2,0), (0,1) and (1,1).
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
        }
        /// <summary>
        /// When you click on the deleted picture
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnPhotoTapped(object sender, EventArgs e)
        {
            // The sender is a tile built by RenderImageGrid, whose first child is its Image.
            var selectedItem = (StackLayout)sender;
            var answer = await Application.Current.MainPage.DisplayAlert(delete, cameraViewModel_question, yes, no);
            if (answer)
            {
                _ImageGrid.Children.Remove(selectedItem);
                var item = (Image)selectedItem.Children[0];
                // The index is read before removal so it still points at the matching MediaFile;
                // deleting the third tile removes MediaFileList[2].
                var imgIndex = Images.IndexOf(item);
                Images.Remove(item);
                MediaFileList.Remove(MediaFileList[imgIndex]);
                // Re-rendering closes the gap left by the removed tile.
                RenderImageGrid();
            }
        }

        /// <summary>
        /// Sending files
        /// </summary>
        /// <returns></returns>
        public async Task SendPhotosAsync()
        {
            // Guards against a second send while one is running. IsBusy is cleared on the empty
            // case, on failure, and after the files are registered in SaveSurveyFilesAsync.
            if (IsBusy) return;
            IsBusy = true;
            // With no photos the user sees an error and the busy flag is released, since no upload
            // starts.
            if (MediaFileList.Count == 0)
            {
                await Application.Current.MainPage.DisplayAlert(error, cameraViewModel_voucherPhoto, ok);
                IsBusy = false;
                return;
            }
            try
            {
                ProgressText = cameraViewModel_progressText;
                // Marked answered before the upload; the catch block sets it back to false if
                // anything fails.
                _survey.IsAnswered = true;
                // The upload path is built from the project Id and the person key; for project 7
                // and key "A1" it is "File?mode=upload&path=/PersonalProjects/7/A1". The response
                // string is passed on for parsing.
                string res = await ServiceHelper.CmosFileHttp(string.Format("File?mode=upload&path=/PersonalProjects/{0}/{1}", _project.Id, PersonCode.Key), MediaFileList);
                await SaveSurveyFilesAsync(res);
            }
            catch (Exception)
            {
                // Any failure in upload, parsing or registration lands here, including the
                // HttpRequestException thrown when registration returns false, and the page stays
                // open.
                IsBusy = false;
                _survey.IsAnswered = false;
                await Application.Current.MainPage.DisplayAlert(error, cameraViewModel_loadingError, ok);
            }
        }
        /// <summary>
        /// Saves the image to the paths desired on the database
        /// </summary>
        /// <param name="resstr"></param>
        /// <returns></returns>
        private async Task SaveSurveyFilesAsync(string resstr)
        {
            // Each entry in Data yields one MediaUrl taken from its Attributes.Path.
            var res = JsonConvert.DeserializeObject<UploadFileResponse>(resstr);
            var files = res.Data;
            // A send again after a failed one registers only the files of this upload.
            _surveyFiles.Clear();
            // SurveyFilesReq refers to the same list as _surveyFiles, so adding to the request
            // also fills the field.
            var req = new SurveyFilesRequest()
            {
                ProjectId = _project.Id,
                SurveyFilesReq = _surveyFiles,
                PersonCode = PersonCode.Key,
            };
            foreach (var file in files)
            {
                req.SurveyFilesReq.Add(new SurveyFiles()
                { MediaUrl = file.Attributes.Path });
            }
            ProgressText = cameraViewModel_progressResult;
            SurveyServices ss = new SurveyServices();
            var filesSent = await ss.SendSurveyFilesAsync(req);
            // A false result becomes an exception so that SendPhotosAsync's catch block resets the
            // state and shows the error.
            if (!filesSent)
                throw new HttpRequestException(cameraViewModel_loadingError);
            // The busy flag is released here only once registration has succeeded; on failure the
            // catch block releases it.
            IsBusy = false;
            List<SurrveyFilesPathModel> paths = new List<SurrveyFilesPathModel>();
            foreach (var item in _surveyFiles)
            {
                SurrveyFilesPathModel pathModel = new SurrveyFilesPathModel()
                {
                    PhotoFilePath = item.MediaUrl
                };
                paths.Add(pathModel);
            }
            // The serialize and deserialize round trip leaves pathCopies holding its own copies of the
            // path models.
            var pathsJson = JsonConvert.SerializeObject(paths);
            var pathCopies = JsonConvert.DeserializeObject<List<SurrveyFilesPathModel>>(pathsJson);
            // The first path replaces any earlier answer text and each later one is appended after
            // a comma, so paths a, b and c give "a,b,c".
            int i = 0;
            foreach (var item in pathCopies)
            {
                if (i < 1)
                {
                    _survey.Answer.Text = item.PhotoFilePath;
                }
                else
                {
                    _survey.Answer.Text = _survey.Answer.Text + "," + item.PhotoFilePath;
                }
                i += 1;
            }
            // The page closes only after the answer text is set; a failed send leaves it open.
            await _Navigation.PopAsync();

        }
    }
}
