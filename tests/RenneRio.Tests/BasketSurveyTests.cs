/*
 * Drives the app through a project's basket question: a household signs in, opens the first week's
 * survey and adds products with names and prices. The tests then check what the pages show and
 * what reached the backend's state. OpenBasket sets the household's offline flag and walks to the
 * basket question. Product fills one product line and returns the list shown after it is kept.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RenneRio.Tests
{
	public class BasketSurveyTests : AppTest
	{
		public BasketSurveyTests() => Start();

		/// <summary>Signs in and opens the basket panel's basket question on the first week's survey.</summary>
		void OpenBasket(bool worksOffline = false)
		{
			// The flag is set before SignIn so it is in place when the app signs in. The lock
			// guards the object that the in-process server also holds.
			lock (Backend.State) Backend.State.ByFamily("100001").WorksOffline = worksOffline;
			SignIn();
			Do("pick list 5", "pick ListView 0", "tap ConsumedButton", "tap btn_Consumption",
				"pick ListView 0", "pick DateSelector 1", "tap Save", "pick ListView 1");
		}

		/// <summary>
		/// Types the name in the first row and the price in the third, keeps the line with Kaydet,
		/// and returns the rows shown, which callers search.
		/// </summary>
		string Product(string name, string price) =>
			Do("pick ListView 0", "type Entry " + name, "tap Save", "pick ListView 2", "type Entry " + price, "tap Save", "tap Kaydet", "show");

		[Fact]
		public void ProductsAreAddedViewedDeletedAndTheBasketSaved()
		{
			OpenBasket();
			Product("Milk", "12.50");
			Assert.Contains("[ListView] #1: Product name - Bread", Do("tap buttonName") + Product("Bread", "7.25"));
			Assert.Contains("[ListView] #1: Price | 12.50", Do("tap View summary #0", "show"));
			Assert.DoesNotContain("Milk", Do("back", "tap Delete #0", "show"));
			Do("tap buttonName");
			Product("Eggs", "30");

			// This household does not work offline by default, so saving with the connection off
			// fails. The same basket is then saved once back online.
			Assert.Contains("ALERT Error: The record could not be saved.", Do("offline on", "tap btnSave"));
			Assert.Contains("ALERT Saved: Your purchase was saved.", Do("answer", "offline off", "tap btnSave"));
			Assert.Matches(@"\[ListView\] #0: \d\d \w+ - Bread , Eggs", Do("answer", "show"));
			// The product rows sit as JSON inside the text of answer 62, numbered by
			// SyncTransactionLevel. Bread is 1 and Eggs 2 because Milk was deleted. Prices are
			// separate answers to 65, with 30 stored as 30.00.
			var saved = Backend.State.Surveys.Last().Answers;
			var basket = JArray.Parse(saved.Single(a => a.Question.Id == 62).Text);
			Assert.Equal(new[] { "1 Bread", "2 Eggs" }, basket.Where(b => (int)b["QuestionId"] == 63).Select(b => b["SyncTransactionLevel"] + " " + b["Text"]));
			Assert.Equal(new[] { "1 7.25", "2 30.00" }, saved.Where(a => a.Question.Id == 65).Select(a => a.SyncTransactionLevel + " " + a.Text));
		}

		[Fact]
		public void UnansweredMandatoryQuestionAndEmptyBasketAreRefused()
		{
			lock (Backend.State)
			{
				var project = Backend.State.Project(6);
				(project.Questions[1].IsMandatory, project.Questions[2].IsMandatory) = (false, true);
			}
			OpenBasket();
			Do("pick ListView 0", "type Entry Milk", "tap Save");
			Assert.Contains("ALERT Error: Please answer all required questions.", Do("tap Kaydet"));
			Assert.Contains("PAGE BasketSurveyPage", Do("answer", "show"));

			Product("Milk", "2");
			// Deleting the only product leaves an empty basket, which btnSave refuses without
			// storing a survey for project 6.
			Assert.Contains("ALERT Warning: No products added yet.", Do("tap Delete #0", "tap btnSave"));
			Assert.DoesNotContain(Backend.State.Surveys, s => s.Project.Id == 6);
			Assert.Contains("PAGE SurveySummaryPage", Do("answer", "back", "back", "tap Continue", "show"));
		}

		[Fact]
		public void ScannedBarcodeAnswersTheBasketsQuestion()
		{
			OpenBasket();
			Do("pick ListView 3", "tap CameraBarcodeButton", "scan 8690000000017");
			Assert.Contains("[ListView] #3: ok.png | Product barcode", Do("show"));
			Product("Milk", "2");
			Assert.Contains("[ListView] #2: Product barcode | 8690000000017", Do("tap View summary #0", "show"));
		}

		[Fact]
		public void OfflineBasketIsQueuedAndSentAtTheNextSignIn()
		{
			// With offline work allowed, the save stays on the phone and reaches the backend only
			// at the next sign-in.
			OpenBasket(worksOffline: true);
			Product("Milk", "2");
			Assert.Contains("ALERT Saved: Saved on the phone", Do("offline on", "tap btnSave"));
			Assert.DoesNotContain(Backend.State.Surveys, s => s.Project.Id == 6);

			Do("answer", "offline off", "back", "tap Sign out");
			SignIn();
			Assert.Equal("Milk", Backend.State.Surveys.Last().Answers.Single(a => a.Question.Id == 63 && a.SyncTransactionLevel == 1).Text);
		}
	}
}
