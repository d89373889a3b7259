/*
 * Exercises a survey made of product, brand, shop, barcode and photo questions. The tests open it
 * from list 9, answer the rows through their pages, and check the answers and files the backend
 * stored. Photo writes a three-byte file of one repeated value and returns the command that hands
 * its path to the app. Each stored upload can then be told apart by its first byte. Saved reads
 * one answer of the last stored survey, and Stored reads the bytes kept for a path, or null.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using BrivoRia.Shared.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RenneRio.Tests
{
	public class ProductQuestionTests : AppTest
	{
		public ProductQuestionTests()
		{
			Start();
			SignIn();
		}

		string Photo(string name, byte b)
		{
			var path = Path.Combine(DataFolder, name);
			File.WriteAllBytes(path, new[] { b, b, b });
			return "photo " + path;
		}

		string OpenSurvey() => Do("pick list 9", "pick PersonList 0", "pick ListView 0", "tap btn_Consumption", "show");

		/// <summary>
		/// Single throws unless the last survey holds exactly one answer to the question.
		/// </summary>
		Answer Saved(int questionId) => Backend.State.Surveys.Last().Answers.Single(a => a.Question.Id == questionId);

		byte[] Stored(string path) => Backend.State.StoredFile(path)?.Bytes;

		[Fact]
		public void ProductsShopsAndBarcodesAreSaved()
		{
			OpenSurvey();
			// Row 1's unfound product is added from category, brand and gender. It is saved
			// upper-cased and joined by slashes, with an empty field before the gender.
			Do("pick ListView 0", "type searchFilter tea", "tap Search", "pick listView 0",
				"pick ListView 1", "type searchFilter caviar", "tap Search", "type searchCategory food", "type searchBrand Acme", "type searchGender all", "tap Add product",
				"pick ListView 2", "type Entry#1 Anatolia", "type subBrand Classic", "type flavor Mint", "tap Save");
			Assert.Contains("PAGE SurveyAnswerControlPage \"Did you mean the Anatolia brand?\"", Do("pick ListView 3", "pick listView 0", "show"));
			Do("tap Yes", "pick ListView 4", "pick ItemsListView 0");
			// Typing and then clearing the search leaves the full shop list. Item 3 there asks for
			// a typed name, which is saved with 9999999 after the bar. A listed shop is saved with
			// its own number.
			Assert.Contains("PROMPT", Do("pick ListView 5", "type SearchBar#1 Green", "type SearchBar#1", "pick ItemsListView 3"));
			// Each photo command comes before the row that asks for it, so the photo choice that
			// follows takes that file.
			Do("answer Bakkal Ali", "pick ListView 6", "tap CameraBarcodeButton", "scan 8690000002004",
				"pick ListView 8", "tap ManualBarcodeButton", "type BarcodeEntry 8690000002011", "tap OkButton",
				Photo("receipt.jpg", 7), "pick ListView 11", "answer Take photo", "tap Continue");
			Assert.Contains("ALERT Saved:", Do("tap Save"));

			Assert.Equal("Black tea 500 g", Saved(1001).Product.ResultDesc);
			Assert.Equal("FOOD/ACME//ALL", Saved(1002).Text);
			Assert.Equal("Anatolia | Classic | Mint", Saved(1003).Text);
			Assert.Equal(10041, Saved(1004).Choice.Id);
			Assert.Equal("Green Market|1", Saved(1005).Text);
			Assert.Equal("Bakkal Ali|9999999", Saved(1006).Text);
			// A scanned barcode gets 1 as its decimal value. The product found for each barcode
			// lands in the row after it.
			Assert.Equal(("8690000002004", 1m), (Saved(1007).Text, Saved(1007).DecimalValue));
			Assert.Equal("Sunflower oil 2 l", Saved(1008).Text);
			Assert.Equal("8690000002011", Saved(1009).Text);
			Assert.Equal("Black tea 500 g", Saved(1010).Text);
			Assert.Equal(new byte[] { 7, 7, 7 }, Stored(Saved(1012).Text));
		}

		[Fact]
		public void PhotosAndCameraPhotosAreUploadedWithTheSurvey()
		{
			OpenSurvey();
			Do("pick ListView 0", "type searchFilter oil", "tap Search", "pick listView 0", "pick ListView 4", "pick ItemsListView 2",
				Photo("shelf.jpg", 1), "pick ListView 10", "answer Take photo",
				Photo("receipt.jpg", 2), "pick ListView 11", "answer Choose from library",
				"pick ListView 12", Photo("a.jpg", 3), "tap Take photo", Photo("b.jpg", 4), "tap Choose from gallery", "tap Finish and send",
				"tap Continue", "tap Save");

			Assert.Equal(new byte[] { 1, 1, 1 }, Stored(Saved(1011).Text));
			Assert.Equal(new byte[] { 2, 2, 2 }, Stored(Saved(1012).Text));
			// Row 12's photos are stored as survey files. Answer 1013 starts with the first file's
			// media URL and a comma.
			var files = Backend.State.SurveyFiles.Where(f => f.Project.Id == 10 && f.PersonCode == "10000101").Select(f => f.MediaUrl).ToList();
			Assert.Equal(new[] { 3, 4 }, files.Select(f => (int)Stored(f)[0]));
			Assert.StartsWith(files[0] + ",", Saved(1013).Text);
		}

		[Fact]
		public void WeekProductPhotosAreSentForTheWeek()
		{
			Do("pick list 9", "pick PersonList 0", "pick ListView 0", "tap Add photo", Photo("a.jpg", 5), "tap Take photo", Photo("b.jpg", 6), "tap Choose from gallery");

			// Week photos go up on Send, as project files for project 10, week 1001 and the first
			// person, in the order taken.
			Assert.Contains("ALERT Uploaded.: The photos were uploaded.", Do("tap Send"));
			var files = Backend.State.ProjectFiles;
			Assert.Equal(new[] { 5, 6 }, files.Select(f => (int)Stored(f.MediaUrl)[0]));
			Assert.All(files, f => Assert.Equal((10, 1001, "10000101"), (f.Project.Id, f.Week.Id, f.PersonCode)));
		}

		[Fact]
		public void BarcodeGoesToTheTappedQuestionAndTheProductAfterIt()
		{
			OpenSurvey();
			Do("pick ListView 2", "type Entry#1 A", "type subBrand B", "type flavor C", "tap Save",
				"pick ListView 8", "tap CameraBarcodeButton", "scan 8690000002028");
			var rows = Do("show");
			// Scanning in row 8 fills row 9 with its product and leaves row 6 unanswered. Choosing
			// no barcode then clears row 9.
			Assert.Contains("#6: turuncu_error.png | Barcode of the product", rows);
			Assert.Contains("#9: ok.png | Product of the second barcode", rows);

			Assert.Contains("ALERT Information: Without a barcode", Do("pick ListView 8", "tap btnNoBarcode"));
			rows = Do("answer", "show");
			Assert.Contains("#2: ok.png | Brand, sub-brand and variety", rows);
			Assert.Contains("#8: ok.png | Barcode of the second product", rows);
			Assert.Contains("#9: turuncu_error.png | Product of the second barcode", rows);
		}

		[Fact]
		public void MistakesThePagesCheck()
		{
			OpenSurvey();
			Assert.Contains("ALERT Error: Product not found", Do("pick ListView 6", "tap ManualBarcodeButton", "type BarcodeEntry 8690000000109", "tap OkButton"));
			Assert.Contains("ALERT Error: Please fill in category, brand and gender.",
				Do("answer", "pick ListView 1", "type searchFilter caviar", "tap Search", "type searchCategory food", "tap Add product"));
			// Finishing the product photos is refused while the receipt photo is missing. Both
			// photo rows then stay unanswered, so Continue is refused.
			Assert.Contains("ALERT Error: Please add a receipt photo first.", Do("answer", "back", "back", "photo", "pick ListView 11", "answer Take photo",
				"pick ListView 12", "photo", "tap Take photo", "tap Finish and send"));
			var rows = Do("answer", "back", "show");
			Assert.Contains("#11: turuncu_error.png | Photo of the receipt", rows);
			Assert.Contains("#12: turuncu_error.png | Photos of the products", rows);
			Assert.Contains("ALERT Error: Please answer all required questions.", Do("tap Continue"));
		}

		[Fact]
		public void BackendAnswersProductsAndShopsFromItsState()
		{
			using var client = new HttpClient();
			HttpResponseMessage Post(string url, string json) => client.PostAsync(Backend.Url + url, new StringContent(json, Encoding.UTF8, "application/json")).Result;
			string Get(string url) => client.GetStringAsync(Backend.Url + url).Result;
			var token = JObject.Parse(Post("/master/Login", "{\"FamilyCode\":\"100001\",\"Password\":\"1234\"}").Content.ReadAsStringAsync().Result)["Token"];
			client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token.ToString());
			string Search(string text) => Post("/api/Survey/SearchProduct", "{\"ProjectId\":10,\"SearchText\":\"" + text + "\"}").Content.ReadAsStringAsync().Result;

			// Search ignores case, including Turkish letters. Two words that were each found alone
			// earlier give an empty array, and blank text gets 400.
			Assert.Contains("Türk kahvesi 100 g", Search("TÜRK kahve"));
			Assert.Equal("[]", Search("tea oil"));
			Assert.Equal(400, (int)Post("/api/Survey/SearchProduct", "{\"ProjectId\":10,\"SearchText\":\" \"}").StatusCode);
			Assert.Contains("\"ResultDesc\":\"Other product\",\"IsCustomEntry\":true", Get("/api/Survey/GetProducts"));
			// Shops come back in this order. The barcode the app reported as not found gets 404
			// from the query.
			Assert.Equal(new[] { "Green Market", "City Bazaar", "Corner Grocery" }, JArray.Parse(Get("/api/Shops/10")).Select(s => (string)s["ShopName"]));
			Assert.Equal(404, (int)Post("/api/ProductQuery", "{\"ProjectId\":10,\"Barcode\":\"8690000000109\"}").StatusCode);
			Assert.Equal(400, (int)Post("/api/Survey/SurveyFiles", "{\"ProjectId\":10,\"PersonCode\":\"10000101\",\"SurveyFilesReq\":[{\"MediaUrl\":\"/x.jpg\"}]}").StatusCode);
		}
	}
}
