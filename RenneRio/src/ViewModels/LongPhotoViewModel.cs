using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using BrivoRia.Models;
using Plugin.Media.Abstractions;
using RenneRio.Models;
using RenneRio.Services;
using Xamarin.Forms;

namespace RenneRio.ViewModels
{
    /// <summary>
    /// View model for the long receipt screen: the shots are kept as paths in ImageData (the
    /// camera page replaces them by one stitched image), then uploaded and sent with the basket
    /// as the receipt photo screen does.
    /// </summary>
    public class LongPhotoViewModel : CamaraViewModel
    {
        public string voucherSelection_shortVoucher { get { return LanguageManager.Instance.GetValue("voucherSelection_shortVoucher") ?? ""; } }
        public ObservableCollection<ImageRes> ImageData { get; } = new ObservableCollection<ImageRes>();
        private ImageRes _SelectedItem;
        public ImageRes SelectedItem { get { return _SelectedItem; } set { SetProperty(ref _SelectedItem, value); } }
        public ListView _ImageList { get; set; }

        public LongPhotoViewModel(INavigation navigation, ListView ImageList, Basket basket) : base(navigation, null, basket)
        {
            _ImageList = ImageList;
        }

        public Task AddImageAsync(MediaFile file)
        {
            ImageData.Add(new ImageRes { Source = file.Path });
            return Task.CompletedTask;
        }

        public new Task SendBasketAsync()
        {
            MediaFileList = ImageData.Select(i => new MediaFile(i.Source, () => System.IO.File.OpenRead(i.Source))).ToList();
            return base.SendBasketAsync();
        }
    }
}
