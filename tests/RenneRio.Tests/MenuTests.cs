/*
 * Drives the signed-in app's side menu: language choice, the vacation switch, complaints, sharing
 * and contact links, and the household's points. Tests change the backend's state under its lock
 * where the menu must see it, and sign out and in again to read it back. They check both page
 * texts and the records the backend stored.
 */
using System.Linq;
using BrivoRia.Shared.Models;
using Xamarin.Forms;
using Xunit;

namespace RenneRio.Tests
{
	public class MenuTests : AppTest
	{
		public MenuTests()
		{
			Start();
			SignIn();
		}

		[Fact]
		public void LanguageSwitchesTheTextsAndBack()
		{
			Assert.Contains("[LanguageList] #0: ✓ English", Do("pick navigationDrawerList 0", "show"));

			var turkish = Do("pick LanguageList 1", "show");
			Assert.Contains("Label: Hoş geldiniz Yılmaz", turkish);
			Assert.Contains("[navigationDrawerList] #4: Çıkış yap", turkish);

			Assert.Contains("Label: Welcome Yılmaz", Do("pick navigationDrawerList 0", "pick LanguageList 0", "show"));
		}

		[Fact]
		public void RightToLeftLanguageTurnsThePages()
		{
			lock (Backend.State)
			{
				// The new language copies the first language's texts and only turns on
				// right-to-left, so page direction is the one change to check.
				var english = Backend.State.Languages[0];
				Backend.State.Languages.Add(new Language { Id = 3, Name = "RTL", IsRightToLeft = true, Data = english.Data });
			}
			Do("tap Sign out");
			SignIn();

			Do("pick navigationDrawerList 0", "pick LanguageList 2");

			// The flow direction is read on the UI thread. The chain runs through the main
			// navigation page, the master-detail page and the detail's navigation page to the page
			// shown.
			Assert.Equal(FlowDirection.RightToLeft, Phone.OnUi(() =>
				((NavigationPage)((MasterDetailPage)((NavigationPage)Phone.App.MainPage).CurrentPage).Detail).CurrentPage.FlowDirection));
		}

		[Fact]
		public void VacationGoesAndComesBack()
		{
			Assert.Contains("[lbl_Vacation] Label: On vacation", Do("pick navigationDrawerList 2", "tap Active", "answer", "show"));
			Assert.True(Backend.State.ByFamily("100001").OnVacation);

			// After signing in again, the label must come from the vacation flag stored on the
			// backend.
			Do("tap Sign out");
			SignIn();
			Assert.Contains("[lbl_Vacation] Label: On vacation", Do("show"));

			Assert.Contains("[lbl_Vacation] Label: Active", Do("pick navigationDrawerList 2", "tap Vacation", "answer", "show"));
			Assert.False(Backend.State.ByFamily("100001").OnVacation);
		}

		[Fact]
		public void ComplaintIsSentForTheChosenPerson()
		{
			// The person is removed from the backend's household while the app still lists them,
			// so sending for them fails. Putting them back at index 1 lets the same message be
			// sent.
			var household = Backend.State.ByFamily("100001");
			var mehmet = household.Person("10000102");
			lock (Backend.State) household.Persons.Remove(mehmet);
			Assert.Contains("ALERT Warning: The record could not be saved.", Do("pick navigationDrawerList 3", "pick PersonSelector 1", "type editor The bread was stale.", "tap Send"));
			lock (Backend.State) household.Persons.Insert(1, mehmet);

			var shown = Do("answer", "tap Send");

			Assert.Contains("ALERT Information: Your message was sent.", shown);
			var message = Backend.State.Messages.Single();
			Assert.Equal("10000102", message.PersonCode);
			Assert.Equal("The bread was stale.", message.ComplaintInformation);
		}

		[Fact]
		public void ComplaintChecksPersonTextAndLength()
		{
			Assert.Contains("Choose a household member", Do("pick navigationDrawerList 3", "tap Send"));
			Assert.Contains("Please write a message.", Do("answer", "pick navigationDrawerList 3", "pick PersonSelector 0", "tap Send"));
			// 251 characters is one past the 250 limit. None of the three refused sends stores a
			// message.
			Assert.Contains("at most 250 characters", Do("answer", "pick navigationDrawerList 3", "pick PersonSelector 0", "type editor " + new string('x', 251), "tap Send"));
			Assert.Empty(Backend.State.Messages);
		}

		[Fact]
		public void ShareAndHelpGoToThePhone()
		{
			Assert.Contains("SHARE Mega Panel | Yılmaz household invites you", Do("pick navigationDrawerList 1"));
			Assert.Contains("SHARE Mega Panel | Yılmaz household invites you", Do("tap ic_share.png"));
			Assert.Contains("SHARE  |  | help@panel.example", Do("tap ic_mail.png"));
			Assert.Contains("OPEN tel:+902125550101", Do("tap ic_telefon.png"));
		}

		[Fact]
		public void HouseholdInfoShowsPointsTotalAndPersons()
		{
			var scores = Do("tap ic_info.png", "show");
			Assert.Contains("[list] #0: Ayşe Yılmaz | 120", scores);
			Assert.Contains("Label: Total points\nLabel: 230", scores);
			Assert.Contains("OPEN https://gifts.panel.example/catalogue?family=100001", Do("tap giftbox.png"));

			Assert.Contains("[list] #2: Elif Yılmaz", Do("pick tabs 1", "show"));

			// With Scores null, switching tabs away and back must not crash the page.
			lock (Backend.State) Backend.State.ByFamily("100001").Scores = null;
			Assert.DoesNotContain("CRASH", Do("pick tabs 1", "pick tabs 0"));
		}
	}
}
