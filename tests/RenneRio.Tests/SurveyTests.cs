/*
 * Walks diary surveys through the app against the test backend. It covers answering questions in
 * order, the page checks, saving online and offline, sending saved records and photos at the next
 * sign-in, and the weekly panel's two parts. Each test gets a fresh app, because xUnit builds a
 * new class instance per test and the constructor calls Start. Backend questions and projects are
 * changed while holding the lock on Backend.State. Photo files carry one repeated byte, which lets
 * a test tell which file reached the backend.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrivoRia.Shared.Models;
using Xamarin.Forms;
using Xunit;

namespace RenneRio.Tests
{
	public class SurveyTests : AppTest
	{
		// The second day of the running week (the date picker's item 2).
		static readonly string Day = DateTime.Today.AddDays(-2).ToString("dd MMM");

		public SurveyTests() => Start();

		/// <summary>Whether the page on top of the app's navigation is busy.</summary>
		bool Busy() => Phone.OnUi(() => ((NavigationPage)((MasterDetailPage)((NavigationPage)Phone.App.MainPage).CurrentPage).Detail).CurrentPage.IsBusy);

		string Photo(string name, byte b)
		{
			var path = Path.Combine(DataFolder, name);
			// Three copies of b make a file whose first byte identifies it in the backend checks.
			// The returned text is a photo command, not a path.
			File.WriteAllBytes(path, new[] { b, b, b });
			return "photo " + path;
		}

		/// <summary>Signs in and opens a new entry of the Drinks diary (questions answered in order).</summary>
		string NewDrinksEntry(params string[] first)
		{
			SignIn();
			// The caller's commands run after sign-in and before the entry is opened, so they can
			// switch the language or go offline first.
			return Do(first.Concat(new[] { "pick list 7", "pick PersonList 0", "pick ListView 0", "tap btn_Consumption", "show" }).ToArray());
		}

		[Fact]
		public void SurveyIsFilledSavedListedAndOpened()
		{
			// Which brand? is absent from a new entry. It shows as row 4 only after an answer on
			// the How did you take it? page.
			Assert.DoesNotContain("Which brand?", NewDrinksEntry());
			Do("pick ListView 0", "pick DateSelector 2", "tap Save", "pick ListView 1", "pick listView 1");
			Assert.Contains("PAGE SelectQuestionPage \"How did you take it?\"", Do("show"));
			Assert.Contains("[ListView] #4: turuncu_error.png | Which brand?", Do("pick listView 1", "show"));
			Do("pick ListView 2", "pick listView 0", "pick listView 1", "tap OK", "pick ListView 3", "type Entry 250", "pick unitCodeList 0",
				"tap Save", "pick ListView 4", "type Entry Nescafe", "tap Save");

			var summary = Do("tap Continue", "show");
			Assert.Contains("[ListView] #1: What did you drink? | Coffee, With milk", summary);
			Assert.Contains("[ListView] #2: Where did you drink it? | at home,at work or school", summary);
			// WorksOffline is not set in this test, so saving while offline must fail, and the
			// same save must go through once back online.
			Assert.Contains("ALERT Error: The record could not be saved.", Do("offline on", "tap Save"));
			Assert.Contains("ALERT Saved: Your record was saved.", Do("answer", "offline off", "tap Save"));
			Assert.Contains($"[ListView] #0: {Day} - Coffee, With milk", Do("answer", "show"));
			Assert.True(Backend.State.WeekState("10000101", 8, 801).Consumed);

			var opened = Do("pick ListView 0", "show");
			Assert.Contains($"[listView] #0: Which day? | {Day}", opened);
			Assert.Contains("[listView] #2: Where did you drink it? | At home, At work or school", opened);
			Assert.Contains("[listView] #3: How much? | 250.00", opened);

			// With the tokens cleared, the back step must bring an error alert and leave the page
			// not busy.
			lock (Backend.State) Backend.State.Tokens.Clear();
			Assert.Contains("ALERT Error:", Do("back"));
			Assert.False(Busy());
		}

		[Fact]
		public void SecondSurveyInTurkishShowsItsTitles()
		{
			NewDrinksEntry("pick navigationDrawerList 0", "pick LanguageList 1");
			var second = Do("back", "tap btn_Consumption", "show");
			Assert.Contains("[ListView] #1: turuncu_error.png | Ne içtiniz?", second);
			Assert.Contains("[listView] #1: radio_unchecked.png | Kahve", Do("pick ListView 0", "pick DateSelector 2", "tap Kaydet", "pick ListView 1", "show"));
		}

		[Fact]
		public void PagesCheckTheHarmlessMistakes()
		{
			NewDrinksEntry();
			Assert.Contains("ALERT Error: Please answer all required questions.", Do("tap Continue"));
			// Required questions left open are marked with the error icon in the list.
			Assert.Contains("[ListView] #3: turuncu_error.png | turuncu_error.png | How much?", Do("answer", "show"));
			Assert.Contains("ALERT Information: Please answer the questions in order.", Do("pick ListView 1"));

			Do("answer", "pick ListView 0", "pick DateSelector 2", "tap Save", "pick ListView 1", "pick listView 2",
				"pick ListView 2", "pick listView 0", "pick listView 1");
			// Options 0 and 1 are already picked, so picking option 2 goes over the limit of two.
			Assert.Contains("ALERT Warning: You can choose at most 2 options.", Do("pick listView 2"));
			Do("answer", "tap OK", "pick ListView 3", "type Entry 250", "pick unitCodeList 0", "tap Save", "pick ListView 4");
			Assert.Contains("ALERT Error: Please fill in the answer.", Do("tap Save"));
		}

		[Fact]
		public void SurveySavedOfflineIsSentAtTheNextSignIn()
		{
			lock (Backend.State)
			{
				Backend.State.ByFamily("100001").WorksOffline = true;
				// A photo question is added at order 7, so the offline record carries a file to be
				// sent later.
				Backend.State.Project(8).Questions.Add(new Question { Id = 87, Order = 7, Type = QuestionType.Photo, Title = "Photo of the shelf", Description = "Take a photo or choose one." });
			}
			NewDrinksEntry("offline on");
			Do("pick ListView 0", "pick DateSelector 2", "tap Save", "pick ListView 1", "pick listView 0", "pick ListView 2", "pick listView 0",
				"tap OK", "pick ListView 3", "type Entry 250", "pick unitCodeList 0", "tap Save", Photo("shelf.jpg", 9), "pick ListView 4", "answer Take photo", "tap Continue");
			Assert.Contains("ALERT Saved: Saved on the phone; it will be sent when you are online.", Do("tap Save"));
			// Offline, the survey for week 801 must not reach the backend before the next online
			// sign-in.
			Assert.DoesNotContain(Backend.State.Surveys, s => s.Week.Id == 801);

			Do("answer", "offline off", "tap Sign out");
			Assert.Contains("(1)", SignIn());
			Assert.Contains($"[ListView] #0: {Day} - Tea", Do("answer", "pick list 7", "pick PersonList 0", "pick ListView 0", "show"));
			// The answer's Text holds the stored file's URL; its bytes 9, 9, 9 show that the shelf
			// photo was sent.
			Assert.Equal(new byte[] { 9, 9, 9 }, Backend.State.StoredFile(Backend.State.Surveys.Last().Answers.Single(a => a.Question.Id == 87).Text)?.Bytes);
		}

		[Fact]
		public void WeeklyPanelAsksTheWeeklyPartThenTheSecondPart()
		{
			lock (Backend.State)
			{
				var questions = Backend.State.Project(9).Questions;
				(questions[1].Order, questions[1].AnswerControl, questions[2].Order) = (3, true, 2);
			}
			SignIn();
			Assert.Contains("Label: Weekly questions", Do("pick list 8", "pick PersonList 0", "pick ListView 0", "tap btn_Consumption", "show"));
			Assert.Contains("ALERT Saved:", Do("pick ListView 0", "pick listView 1", "tap Continue", "tap Save"));
			// Only the weekly part is saved here, as one weekly survey with a single answer,
			// choice 912.
			Assert.Equal(912, Backend.State.WeeklySurveys.Single().Answers.Single().Choice.Id);

			var second = Do("answer", "show");
			Assert.Contains("[ListView] #1: turuncu_error.png | Which day?", second);
			// The second part lists Which day? at row 1 and leaves out the How often question.
			Assert.DoesNotContain("How often", second);
			Do("pick ListView 0", "type Entry Bread", "tap Save", "pick ListView 1", "pick DateSelector 2", "tap Save",
				"pick ListView 2", "type EntryInteger 3", "tap Save", "tap Continue");
			var summary = Do("show");
			Assert.Contains($"[ListView] #1: Which day? | {Day}", summary);
			Assert.Contains("[ListView] #2: How many products? | 3", summary);
			Assert.Contains($"[ListView] #0: {Day} - Bread", Do("tap Save", "answer", "show"));
		}

		[Fact]
		public void WeeklyPanelsSecondPartSavedOfflineIsKept()
		{
			lock (Backend.State) Backend.State.ByFamily("100001").WorksOffline = true;
			SignIn();
			// The weekly part is saved online, then the second part is answered offline.
			Do("pick list 8", "pick PersonList 0", "pick ListView 0", "tap btn_Consumption", "pick ListView 0", "pick listView 1", "tap Continue", "tap Save",
				"answer", "offline on", "pick ListView 0", "pick DateSelector 2", "tap Save", "pick ListView 1", "type Entry Bread", "tap Save", "tap Continue");
			Assert.Contains("ALERT Saved: Saved on the phone", Do("tap Save"));
		}

		[Fact]
		public void WeeklyPartWithAPhotoSavedOfflineIsSentAtTheNextSignIn()
		{
			lock (Backend.State)
			{
				Backend.State.ByFamily("100001").WorksOffline = true;
				// Marked as weekly, this photo question is answered within the weekly part, which
				// is then saved offline.
				Backend.State.Project(9).Questions.Add(new Question { Id = 95, Order = 5, Type = QuestionType.Photo, Title = "Photo of the shelf", Description = "Take a photo or choose one.", IsWeeklyQuestion = true });
			}
			SignIn();
			Do("offline on", "pick list 8", "pick PersonList 0", "pick ListView 0", "tap btn_Consumption", "pick ListView 0", "pick listView 1",
				Photo("shelf.jpg", 8), "pick ListView 1", "answer Take photo", "tap Continue", "tap Save", "answer", "offline off", "tap Sign out");
			SignIn();
			Assert.Equal(new byte[] { 8, 8, 8 }, Backend.State.StoredFile(Backend.State.WeeklySurveys.Single().Answers.Single(a => a.Question.Id == 95).Text)?.Bytes);
		}

		[Fact]
		public void CameraPhotosAreSentAgainAfterAFailedRegistration()
		{
			SignIn();
			Do("pick list 9", "pick PersonList 0", "pick ListView 0", "tap btn_Consumption", "pick ListView 0", "type searchFilter oil", "tap Search", "pick listView 0",
				"pick ListView 4", "pick ItemsListView 2", Photo("receipt.jpg", 2), "pick ListView 11", "answer Take photo");
			// projects is the list held in Backend.State, so removing and re-adding 10 makes the
			// upload fail and then succeed without a restart.
			var projects = Backend.State.ByFamily("100001").Persons[0].Projects;
			lock (Backend.State) projects.Remove(10);
			Do("pick ListView 12", Photo("a.jpg", 3), "tap Take photo", Photo("b.jpg", 4), "tap Choose from gallery");
			Assert.Contains("ALERT Error: The photos could not be uploaded.", Do("tap Finish and send"));
			lock (Backend.State) projects.Add(10);
			Do("answer", "tap Finish and send", "tap Continue", "tap Save");

			var files = Backend.State.SurveyFiles.Select(f => f.MediaUrl).ToList();
			// Only the two camera photos, bytes 3 then 4, are stored as survey files, in that
			// order. The answer to question 1013 lists their URLs joined by commas.
			Assert.Equal(new[] { 3, 4 }, files.Select(f => (int)Backend.State.StoredFile(f).Bytes[0]));
			Assert.Equal(string.Join(",", files), Backend.State.Surveys.Last().Answers.Single(a => a.Question.Id == 1013).Text);
		}

		[Fact]
		public void WeekProductPhotosThatCannotBeSentAreNotReportedSent()
		{
			SignIn();
			Do("pick list 9", "pick PersonList 0", "pick ListView 0", "tap Add photo", Photo("a.jpg", 5), "tap Take photo");
			lock (Backend.State) Backend.State.ByFamily("100001").Persons[0].Projects.Remove(10);
			Assert.Contains("ALERT Error: The photos could not be uploaded.", Do("tap Send"));
			// After the failed send, no Uploaded alert may follow.
			Assert.DoesNotContain("ALERT Uploaded", Do("answer"));
		}

		[Fact]
		public void RoutedTypesOpenThePagesThatHandleThem()
		{
			lock (Backend.State)
			{
				// These four questions replace project 8's survey, one per routed type, so each
				// row opens its own page.
				Backend.State.Project(8).SpecialWeeklyQuestionsId = "181|189";
				Backend.State.Project(8).Questions = new List<Question>
				{
					new Question { Id = 181, Order = 1, Type = QuestionType.Number, Title = "How much?", Description = "Choose one option.", UnitCode = "pcs:1" },
					new Question { Id = 182, Order = 2, Type = QuestionType.Integer, Title = "How many products?", Description = "Choose one option." },
					new Question { Id = 183, Order = 3, Type = QuestionType.Images, Title = "Tea", Description = "Choose one option.",
						Choices = { new Choice { Id = 1831, Title = "Tea", ImageUrl = "tea.png" } } },
					new Question { Id = 184, Order = 4, Type = QuestionType.Time, Title = "Which day?", Description = "Choose the day." },
				};
			}
			NewDrinksEntry();

			var number = Do("pick ListView 0", "show");
			Assert.Contains("[EntryInteger] Entry", number);
			// UnitCode pcs:1 shows pcs in the unit picker. The Integer question gets the same
			// entry but no picker.
			Assert.Contains("[unitCodeList] Picker: pcs", number);
			var integer = Do("back", "pick ListView 1", "show");
			Assert.Contains("[EntryInteger] Entry", integer);
			Assert.DoesNotContain("unitCodeList", integer);
			Assert.Contains("[collectionView] #0: tea.png | Tea", Do("back", "pick ListView 2", "show"));
			// Picking the image marks row 2 with the ok icon.
			Assert.Contains("[ListView] #2: ok.png | Tea", Do("pick collectionView 0", "show"));
			Assert.Contains("[TimeSelector] Picker", Do("pick ListView 3", "show"));
		}
	}
}
