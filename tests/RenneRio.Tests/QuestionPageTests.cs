using System.Linq;
using Xunit;

namespace RenneRio.Tests
{
	public class QuestionPageTests : AppTest
	{
		public QuestionPageTests() => Start();

		[Fact]
		public void ReopenedMultipleChoiceAndAmountAreChecked()
		{
			lock (Backend.State)
				Backend.State.Project(8).Questions.Single(q => q.Id == 83).Choices.Single(c => c.Id == 833).IsCustomEntry = true;
			SignIn();
			Do("pick list 7", "pick PersonList 0", "pick ListView 0", "tap btn_Consumption", "pick ListView 0", "pick DateSelector 2", "tap Save",
				"pick ListView 1", "pick listView 0", "pick ListView 2", "pick listView 2", "answer Cafe Nero", "pick listView 0", "tap OK");

			// A saved typed entry is unselected on reopening, with its own title back.
			var reopened = Do("pick ListView 2", "pick listView 2", "show");
			Assert.DoesNotContain("CRASH", reopened);
			Assert.Contains("[listView] #2: checkbox_unchecked.png | Restaurant or café", reopened);

			// An answer cleared by an earlier question's change does not count against the limit.
			Assert.DoesNotContain("ALERT", Do("pick listView 1", "tap OK", "pick ListView 1", "pick listView 2", "pick ListView 2", "pick listView 0"));
		}
	}
}
