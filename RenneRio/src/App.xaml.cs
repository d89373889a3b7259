using System.Threading.Tasks;
using Plugin.Media;
using Plugin.Media.Abstractions;
using RenneRio.Helpers;
using RenneRio.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneRio
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class App : Application
	{
		public App()
		{
			InitializeComponent();
			// The household's server is only learnt at sign-in; a restart goes on with the saved one.
			if (!string.IsNullOrEmpty(Settings.ServerUrl))
				Constants.BaseApiAddress = Settings.ServerUrl;
			MainPage = new NavigationPage(new UserLoginPage());
		}

		/// <summary>
		/// A photo from the camera; null when the user backs out.
		/// </summary>
		public static Task<MediaFile> TakePhoto()
		{
			return CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions());
		}

		/// <summary>
		/// A photo from the gallery; null when the user backs out.
		/// </summary>
		public static Task<MediaFile> PickPhoto()
		{
			return CrossMedia.Current.PickPhotoAsync(new PickMediaOptions());
		}
	}
}
