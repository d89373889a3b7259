/*
 * Drives the diary's receipt flow with scripted phone commands, then checks both the screen text
 * and what the test backend stored. Shot writes solid red PNGs of set sizes, so a stitched result
 * can be judged by its width and height alone. The three flow tests first call OpenDiaryWeek. The
 * last test calls CustomCameraPage.Combine directly on the UI thread, once for Android and once
 * for iOS.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using RenneRio.Views.Diary;
using SkiaSharp;
using Xunit;

namespace RenneRio.Tests
{
	public class ReceiptTests : AppTest
	{
		/// <summary>A photo of one colour, written as a PNG into the phone's data folder.</summary>
		string Shot(string name, int width, int height)
		{
			var path = Path.Combine(DataFolder, name + ".png");
			using var bitmap = new SKBitmap(width, height);
			bitmap.Erase(SKColors.Red);
			// The stream is disposed when the method returns, so the PNG is complete on disk
			// before a caller reads it back or sends its path.
			using var file = File.Create(path);
			bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
			return path;
		}

		/// <summary>Signs in and opens the diary's first week ("I went shopping").</summary>
		void OpenDiaryWeek(string os = "Android")
		{
			Start(os);
			SignIn();
			Do("pick list 6", "pick ListView 0", "tap ConsumedButton");
		}

		[Fact]
		public async Task TwoReceiptPhotosAreSentAndShown()
		{
			OpenDiaryWeek();
			string first = Shot("a", 300, 500), second = Shot("b", 200, 400);
			Do("tap Take receipt photo", "photo " + first, "tap Take photo", "photo " + second, "tap Choose from gallery", "tap Finish and send");

			var photos = Backend.State.Baskets.Single().Photos;
			Assert.Equal(2, photos.Count);
			Assert.Equal(File.ReadAllBytes(second), Backend.State.StoredFile(photos[1].MediaUrl).Bytes);
			Assert.Contains("[ListView] #0: ok.png", Do("back", "show"));

			var bills = Do("pick ListView 0", "tap Show receipts", "show");
			Assert.Contains("[List] #1:", bills);
			var shown = Do("pick List 1").Split('\n').Single(l => l.StartsWith("PHOTOS"));
			Assert.StartsWith("PHOTOS 1: ", shown);
			// The PHOTOS line is split on spaces and its fourth token is fetched as a URL; the
			// downloaded bytes must again equal the second shot.
			Assert.Equal(File.ReadAllBytes(second), await new HttpClient().GetByteArrayAsync(shown.Split(' ')[3]));
		}

		[Fact]
		public void LongReceiptIsStitchedFromThreeShotsAndSent()
		{
			OpenDiaryWeek();
			Do("tap Take receipt photo", "tap Long receipt", "tap Take photo");
			foreach (var name in new[] { "a", "b", "c" })
				Do("photo " + Shot(name, 300, 500));

			Assert.Matches(@"\[ImageList\] #0: [0-9a-f-]+\.jpg", Do("back", "show"));
			Assert.DoesNotContain("[ImageList] #1:", Do("show"));
			Do("tap Finish and send");

			// The screen is 640 high and the ghost strip 0.4 of it: each later shot loses its top 0.4 × 500 - 55 rows.
			var stored = Backend.State.StoredFile(Backend.State.Baskets.Single().Photos.Single().MediaUrl);
			using var image = SKBitmap.Decode(stored.Bytes);
			// Traced: the first shot keeps all 500 rows and each later one keeps 500 - 145 = 355,
			// so the result is 500 + 710 = 1210 rows high and 300 wide.
			Assert.Equal((300, 500 + 2 * (500 - 145)), (image.Width, image.Height));
		}

		[Fact]
		public void NoPhotoOrACancelledCameraSendsNothing()
		{
			OpenDiaryWeek();
			const string noPhoto = "ALERT Error: Please add a receipt photo first.";
			// Three routes end with no picture: sending at once, a photo command with no path, and
			// leaving the long receipt camera with back. None of them may create a basket.
			Assert.Contains(noPhoto, Do("tap Take receipt photo", "tap Finish and send"));
			Assert.Contains(noPhoto, Do("answer", "photo", "tap Take photo", "tap Finish and send"));
			Assert.Contains(noPhoto, Do("answer", "tap Long receipt", "tap Take photo", "back", "tap Finish and send"));
			Assert.DoesNotContain("[ImageList] #0:", Do("answer", "show"));
			Assert.Empty(Backend.State.Baskets);
		}

		[Fact]
		public void StitchingKeepsTheWidestShotAndTurnsShotsOnIos()
		{
			Start();
			var files = new List<string> { Shot("a", 300, 400), Shot("b", 320, 500), Shot("c", 280, 600) };
			// A crop of 400 of 1000: shot b loses 200 - 55 rows, shot c 240 - 55.
			using (var image = Phone.OnUi(() => CustomCameraPage.Combine(files, 400, 1000)))
				Assert.Equal((320, 400 + 355 + 415), (image.Width, image.Height));

			Start("iOS");
			// On iOS each shot is turned, so heights become widths. The width is the tallest shot,
			// 600; the first keeps all 300, then 320 - (128 - 55) and 280 - (112 - 55).
			using (var image = Phone.OnUi(() => CustomCameraPage.Combine(files, 400, 1000)))
				Assert.Equal((600, 300 + (320 - 73) + (280 - 57)), (image.Width, image.Height));
		}
	}
}
