/*
 * Covers the panel lists reached from the menu: choosing a person, week order, not-consumed
 * answers, offline week answers, the Ramadan and daily day pickers, and deleting week entries.
 * Most tests drive the app with Do and then check the answers the backend stored. The last test
 * posts straight to the backend's API with a token from its login.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RenneRio.Tests
{
	public class PanelTests : AppTest
	{
		public PanelTests()
		{
			Start();
			SignIn();
		}

		[Fact]
		public void PersonalPanelAsksWhoThenShowsTheirWeeks()
		{
			Assert.Contains("[PersonList] #2: Elif Yılmaz", Do("pick list 0", "show"));

			var weeks = Do("pick PersonList 0", "show");
			Assert.Contains("PAGE SurveyWeekSelectionPage \"Food consumption\"", weeks);
			Assert.Contains("[ListView] #1: ok.png", weeks);
			Assert.Contains("[ListView] #2: turuncu_error.png", weeks);
		}

		[Fact]
		public void OtherPanelAnswersForTheFirstPerson()
		{
			Assert.Contains("PAGE SurveyWeekSelectionPage \"Household media use\"", Do("pick list 1", "show"));

			Do("pick ListView 0", "tap NotConsumedButton");

			// This panel skips the person list, so the answer is stored under the first person's
			// code.
			Assert.Equal("10000101", Backend.State.WeekAnswers.Last().PersonCode);
		}

		[Fact]
		public void WeeksAreAnsweredInOrder()
		{
			Do("pick list 0", "pick PersonList 1");

			// The fourth week has not started, and the second is refused while the first is
			// unanswered. The first week opens, and once it is answered the second opens too.
			Assert.Contains("ALERT Error: This week has not started yet.", Do("pick ListView 3"));
			Assert.Contains("ALERT Error: Please answer the earlier weeks first.", Do("answer", "pick ListView 1"));
			Assert.Contains("PAGE WeekAnswerSelectionPage", Do("answer", "pick ListView 0", "show"));
			Assert.Contains("[ListView] #0: ok.png", Do("tap NotConsumedButton", "show"));
			Assert.False(Backend.State.WeekState("10000102", 1, 101).Consumed);
			Assert.Contains("PAGE WeekAnswerSelectionPage", Do("pick ListView 1", "show"));
		}

		[Fact]
		public void OfflineWeekAnswerIsSentAtTheNextSignIn()
		{
			lock (Backend.State) Backend.State.ByFamily("100001").WorksOffline = true;
			Do("tap Sign out");
			SignIn();
			// The count is taken after the fresh sign-in, so anything sent at that sign-in is
			// already included.
			int stored = Backend.State.WeekAnswers.Count;

			Do("offline on", "pick list 0", "pick PersonList 1", "pick ListView 0", "tap NotConsumedButton");
			// Offline work is allowed, so nothing reaches the backend until the next sign-in. The
			// answer is then sent under the second person's code.
			Assert.Equal(stored, Backend.State.WeekAnswers.Count);

			Do("offline off", "back", "tap Sign out");
			SignIn();
			Assert.Equal(stored + 1, Backend.State.WeekAnswers.Count);
			Assert.Equal("10000102", Backend.State.WeekAnswers.Last().PersonCode);
		}

		[Fact]
		public void RamadanDaysThenWeeksThenStraightToWeeks()
		{
			var hijri = new UmAlQuraCalendar();
			// Month 9, day 3 of next year's Um al-Qura year, so three days are offered, rows 0 to
			// 2.
			lock (Backend.State) Backend.State.RamadanToday = new DateTime(hijri.GetYear(DateTime.Today) + 1, 9, 3, hijri);

			var days = Do("pick list 2", "pick PersonList 0", "show");
			Assert.Contains("[ListView] #2:", days);
			Assert.DoesNotContain("[ListView] #3:", days);
			Assert.Contains("ALERT Error:", Do("tap Save"));
			Do("answer", "pick Picker#0 0", "pick Picker#1 1", "pick Picker#2 0");

			Assert.Contains("PAGE SurveyWeekSelectionPage \"Ramadan table\"", Do("tap Save", "show"));
			// Picker indexes 0, 1 and 0 are stored as codes 1, 0 and 1, read in date order.
			Assert.Equal(new[] { 1, 0, 1 }, Backend.State.RamadanAnswers.OrderBy(a => a.RamadanDate).Select(a => a.Code));

			Do("back");
			// With the days answered, the person's choice goes straight to the week list.
			Assert.Contains("PAGE SurveyWeekSelectionPage \"Ramadan table\"", Do("pick list 2", "pick PersonList 0", "show"));
		}

		[Fact]
		public void DailyPanelDaysThenTheWeeksEntries()
		{
			var days = Do("pick list 3", "pick PersonList 0", "pick ListView 2", "show");
			Assert.Contains("[cigaretLabel] Label: Did you smoke on these days?", days);
			// Counts the day rows shown, then answers each one with 0 and 1 in turn.
			int count = days.Split('\n').Count(l => l.StartsWith("[ListView] #"));
			Assert.Contains("ALERT Error: Please answer all required questions.", Do("tap Save"));
			Do("answer");
			for (int i = 0; i < count; i++)
				Do($"pick Picker#{i} {i % 2}");

			Assert.Contains("ALERT Success: Your daily answers were saved.", Do("tap Save"));
			Assert.Contains("PAGE SurveyWelcomePage \"Daily smoking\"", Do("answer", "show"));
			Assert.Equal(count, Backend.State.DailyFor("10000101", 4, 403).Count);
		}

		[Fact]
		public void WeekEntriesOpenAndDelete()
		{
			var entries = Do("pick list 0", "pick PersonList 0", "pick ListView 1", "show");
			Assert.Contains("[ListView] #0: ", entries);
			Assert.Contains("[ListView] #1: ", entries);

			// Delete opens a sheet, and answering Delete confirms it, leaving one survey for
			// project 1, week 102.
			Assert.Contains("SHEET", Do("tap Delete #0"));
			Assert.Contains("ALERT Success:", Do("answer Delete"));
			Assert.DoesNotContain("[ListView] #1: ", Do("answer", "show"));
			Assert.Equal(1, Backend.State.Surveys.Count(s => s.Project.Id == 1 && s.Week.Id == 102));

			Do("back", "back", "pick list 4", "pick PersonList 0", "pick ListView 1", "pick ListView 0");
			Assert.Contains("PAGE SummarySurveyListPage", Do("show"));
		}

		[Fact]
		public void BackendWeekStateFollowsWhatWasStored()
		{
			using var client = new HttpClient();
			string Post(string url, string json) =>
				client.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
			// The token from Login goes into a bearer header for each API call that follows.
			var token = JObject.Parse(Post(Backend.Master + "Login", "{\"FamilyCode\":\"100001\",\"Password\":\"1234\"}"))["Token"].ToString();
			client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
			JObject Week(int id) => JArray.Parse(Post(Backend.Url + "/api/ProjectWeeksForUser", "{\"ProjectId\":1,\"PersonCode\":\"10000102\"}"))
				.Cast<JObject>().Single(w => (int)w["Week"]["Id"] == id);

			// A not-consumed answer marks week 101 answered but not consumed. Posting a survey
			// with no answers marks week 102 both answered and consumed.
			Assert.False((bool)Week(101)["AnsweredForConsumption"]);
			Post(Backend.Url + "/api/AddProjectWeekAnswer", "{\"Answer\":false,\"WeekId\":101,\"AddByPersonCode\":true,\"PersonCode\":\"10000102\"}");
			Assert.True((bool)Week(101)["AnsweredForConsumption"]);
			Assert.False((bool)Week(101)["ConsumedAnyGoods"]);

			Post(Backend.Url + "/api/Survey", "{\"Project\":{\"Id\":1},\"Week\":{\"Id\":102},\"PersonCode\":\"10000102\",\"Answers\":[]}");
			Assert.True((bool)Week(102)["AnsweredForConsumption"]);
			Assert.True((bool)Week(102)["ConsumedAnyGoods"]);
		}
	}
}
