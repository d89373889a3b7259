/*
 * Stitches the photos taken on this page into one tall image, for a diary entry. Each value set on
 * UrlPath is added to the shared ImageData collection and records the preview's height and offset
 * in Height and CropHeight. GoBack then passes every collected source to Combine, which decodes
 * each photo (rotating it on iOS), keeps the first whole and crops the top off each later one with
 * CroppedBitmap. Convert writes the result as a JPEG, and GoBack swaps the collection's contents
 * for that single file before leaving the page. Combine's scaling relies on UrlPath having set
 * Height and CropHeight first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


using SkiaSharp;
using Plugin.Media.Abstractions;
using System.Collections.ObjectModel;
using RenneRio.Models;

namespace RenneRio.Views.Diary
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomCameraPage : ContentPage, System.ComponentModel.INotifyPropertyChanged
    {
    

        string url;
        /// <summary>
        /// Preview height plus its Y offset (Y is negated and then subtracted), read as the overlap
        /// between photos; Combine scales it against Height.
        /// </summary>
        public double CropHeight { get; set; }
        /// <summary>
        /// Declared on the page itself, so inside this class Height means the preview height
        /// recorded by UrlPath rather than the page's layout height.
        /// </summary>
        public double Height { get; set; }
        public string UrlPath
        {
            get { return url; }
            set
            {
                url = value;
                ImageData.Add(new ImageRes { Source = UrlPath });
                IsVisible = true;

                // Yields imgPriv only when it is a direct child of Main; otherwise preview is null
                // and reading Height fails.
                var preview = Main.Children.Where(elem => elem == imgPriv).FirstOrDefault();
                var height = preview.Height;
                var y = preview.Y;
                // For example, a 600-high preview at Y -200 gives CropHeight 400, so later photos
                // lose about two thirds of their height.
                CropHeight = height - y * (-1);
                Height = height;
                OnPropertyChanged("UrlPath");
            }
        }


        private bool moveImage;
        public bool MoveImage
        {
            get { return moveImage; }
            set
            {
                moveImage = value;
                OnPropertyChanged("MoveImage");
            }
        }


        private bool isVisible;
        public bool IsVisible
        {
            get
            {
                return isVisible;
            }
            set
            {
                isVisible = value;
                OnPropertyChanged("IsVisible");

            }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            // Copying the handler first means the null check and the call use the same subscriber
            // list.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The caller's own collection instance; GoBack replaces its contents, which is how the
        /// combined photo reaches the caller.
        /// </summary>
        public ObservableCollection<ImageRes> ImageData;


        public CustomCameraPage(ObservableCollection<ImageRes> ImageData)
        {
            InitializeComponent();
            // Binding to the page itself lets the XAML read IsVisible, MoveImage and UrlPath.
            BindingContext = this;
            IsVisible = false;

            this.ImageData = ImageData;
        }




        public void GoBack()
        {

            // The sources are copied out first because the collection is cleared before the
            // combined file is added.
            var urlList = ImageData.Select(x => x.Source).ToList();
            if (urlList.Count > 0)
            {
                var combined = Combine(urlList, CropHeight, Height);
                ImageData.Clear();
                // iOS has no such camera folder; there the picture goes to the app's documents.
                var path = (Device.RuntimePlatform == "iOS" ? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/" : "/storage/emulated/0/DCIM/Camera/") + Guid.NewGuid().ToString() + ".jpg";
                ImageData.Add(new ImageRes { Source = Convert(combined, path).Path });
            }
            // Not awaited, and it runs whether or not any photo was taken.
            Navigation.PopAsync();

        }


        public static SKImage Combine(List<string> files, double cropHeight, double previewHeight)
        {

            List<SKBitmap> bitmapList = new List<SKBitmap>();
            SKImage finalImage = null;

            try
            {
                int width = 0;
                int height = 0;
                bool firstMeasured = false;

                foreach (var filename in files)
                {
                    var bitmap = SKBitmap.Decode(filename);

                    if (Device.RuntimePlatform == "iOS")
                    {
                        bitmap = Rotate(bitmap);
                    }

                    // The strip is as wide as the widest photo; narrower ones are drawn at the
                    // left edge.
                    width = bitmap.Width > width ? bitmap.Width : width;
                    if (!firstMeasured)
                    {
                        height += bitmap.Height;
                        firstMeasured = true;
                    }
                    else
                    {
                        // Only the rows below the crop are drawn (see CroppedBitmap), so only
                        // they add to the height.
                        var result = (bitmap.Height * cropHeight) / previewHeight;
                        height += (int)(bitmap.Height - (System.Convert.ToSingle(result) - 55));
                    }
                    bitmapList.Add(bitmap);
                }

                using (var surface = SKSurface.Create(new SKImageInfo(width, height)))
                {
                    SKCanvas canvas = surface.Canvas;

                    canvas.Clear(SKColors.Transparent);

                    int top = 0;
                    int left = 0;
                    bool firstDrawn = false;

                    foreach (var bitmap in bitmapList)
                    {
                        if (!firstDrawn)
                        {
                            canvas.DrawBitmap(bitmap, SKRect.Create(left, top, bitmap.Width, bitmap.Height));
                            firstDrawn = true;
                            top += bitmap.Height;
                        }
                        else
                        {
                            // Scales the on-screen overlap into this photo's pixels. For example,
                            // a 4000-pixel-high photo with cropHeight 400 and previewHeight 1000
                            // gives 1600.
                            var result = (bitmap.Height * cropHeight) / previewHeight;
                            var croppedBitmap = CroppedBitmap(bitmap, System.Convert.ToSingle(result));
                            canvas.DrawBitmap(croppedBitmap, SKRect.Create(left, top, croppedBitmap.Width, croppedBitmap.Height));
                            top += croppedBitmap.Height;
                            croppedBitmap.Dispose();
                        }
                    }

                    // The snapshot outlives the surface, which is disposed when the using block
                    // ends.
                    finalImage = surface.Snapshot();
                }

                return finalImage;
            }
            finally
            {
                // Runs even if decoding or drawing throws; the cropped copies are disposed as each
                // is drawn.
                foreach (var bitmap in bitmapList)
                {
                    bitmap.Dispose();
                }
            }


        }



        public static SKBitmap CroppedBitmap(SKBitmap bitmap, float cropH)
        {

            // Starts 55 rows above the scaled crop line, matching Combine's height sum: a
            // 4000-high photo with cropH 1600 keeps rows 1545 to 4000, 2455 rows, as 4000 - (1600
            // - 55) gives.
            SKRect sourceRect = new SKRect(0, cropH - 55, bitmap.Width, bitmap.Height);
            SKBitmap cropped = new SKBitmap((int)sourceRect.Width, (int)sourceRect.Height, false);

            SKRect targetRect = new SKRect(0, 0, sourceRect.Width, sourceRect.Height);
            SKRect source = new SKRect(sourceRect.Left, sourceRect.Top, sourceRect.Right, sourceRect.Bottom);
            using (SKCanvas canvas = new SKCanvas(cropped))
                canvas.DrawBitmap(bitmap, source, targetRect);

            return cropped;
        }

        public static SKBitmap Rotate(SKBitmap bitmap)
        {
            // The input bitmap is disposed here, so callers must use only the returned one, as
            // Combine does by reassigning.
            using (bitmap)
            {
                // Width and height are swapped: a 3000-wide, 4000-high photo becomes 4000 wide and
                // 3000 high.
                var rotated = new SKBitmap(bitmap.Height, bitmap.Width, false);
                using (var canvas = new SKCanvas(rotated))
                {
                    // Translating by the new width and then rotating 90 degrees turns the photo
                    // clockwise: its top-left pixel lands at the top-right, so its top row becomes
                    // the right column.
                    canvas.Translate(rotated.Width, 0);
                    canvas.RotateDegrees(90);
                    canvas.DrawBitmap(bitmap, 0, 0);
                }

                return rotated;
            }
        }

        public MediaFile Convert(SKImage image, string filePath)
        {
            // The image is disposed here, with its JPEG data (quality 85, as the camera's photos)
            // and their stream, once the file is written; the file's stream is read from the file.
            using (image)
            using (var data = image.Encode(SKEncodedImageFormat.Jpeg, 85))
            using (var stream = data.AsStream())
            using (var fileStream = new System.IO.FileStream(filePath, System.IO.FileMode.Create, System.IO.FileAccess.Write))
            {
                stream.CopyTo(fileStream);
            }
            return new MediaFile(filePath, streamGetter: () => System.IO.File.OpenRead(filePath));
        }

    }
}
