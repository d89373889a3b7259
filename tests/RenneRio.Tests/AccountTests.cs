using System.Linq;
using System.Net.Http;
using System.Text;
using Xunit;

namespace RenneRio.Tests
{
	public class AccountTests : AppTest
	{
		[Fact]
		public void RegisterOnIosInDemoThenSignInWithTheNewCode()
		{
			// AppStatus is set before Start, so the app sees demo status from launch. The lock is
			// the same one the endpoints take on the state.
			lock (Backend.State) Backend.State.AppStatus = "demo";
			Start("iOS");

			var shown = Do("tap Register", "type Entry#1 Ali", "type Entry#2 Veli", "type Entry#3 4321", "tap Record");
			// The alert gives the new family code and the PIN typed in Entry#3. Signing in with
			// them below shows that the household was stored.
			Assert.Contains("ALERT Information: Your Order Has Been Successfully Recorded. Family code: 100003 PIN: 4321", shown);
			Do("answer Ok", "toggle sw_acceptedTerms", "tap Accept", "tap Sign out");

			SignIn("100003", "4321");
			Assert.Contains("PAGE WelcomePage", Do("show"));

			// A second registration with the connection off must stop at the app's no-internet
			// alert.
			Do("tap Sign out", "tap Register", "type Entry#1 Can", "type Entry#2 Veli", "type Entry#3 5555", "offline on", "tap Record");
			Assert.Contains("ALERT Error: There is no internet connection!", Do("answer Ok"));
		}

		[Fact]
		public void RegisterIsOfferedOnlyOnIosInDemo()
		{
			Start();

			Assert.DoesNotContain("Button: Register", Do("show"));
			lock (Backend.State) Backend.State.AppStatus = "demo";
			// Even after the switch to demo, Start without a platform shows no Register button,
			// unlike the iOS run above.
			Start();
			Assert.DoesNotContain("Button: Register", Do("show"));
		}

		[Fact]
		public void ResetThePinByCodeThenSignInWithIt()
		{
			Start();
			Do("tap Forgot Password?", "type Entry#1 ayse@example.com", "tap Submit Verification  Code");
			// Single also checks that exactly one reset code was issued.
			var code = Backend.State.ResetCodes.Single().Code;

			var shown = Do("type Entry#2 " + code, "type Entry#3 2468", "type Entry#4 2468", "tap Change Password");
			Assert.Contains("ALERT Congratulations: Your password changed successfully", shown);
			Do("answer Ok");

			// The old PIN must now fail and the new one succeed.
			Assert.Contains("ALERT Error: Unsucessfull", SignIn(pin: "1234"));
			Do("answer Ok");
			SignIn(pin: "2468");
			Assert.Contains("PAGE WelcomePage", Do("show"));
		}

		[Fact]
		public void ResetFormChecksWhatIsTyped()
		{
			Start();
			Do("tap Forgot Password?");

			Assert.Contains("ALERT Warning: Mail field cannot be empty", Do("tap Submit Verification  Code"));
			// A bare answer dismisses the previous warning before the next input.
			Assert.Contains("ALERT Warning: Incorrect Format Mail", Do("answer", "type Entry#1 ayse@example", "tap Submit Verification  Code"));
			Assert.Contains("No household has this e-mail address.", Do("answer", "type Entry#1 nobody@example.com", "tap Submit Verification  Code"));
			Assert.Contains("No household has this e-mail address.", Do("answer", "type Entry#1 nobody@example.info", "tap Submit Verification  Code"));
			Do("answer", "type Entry#1 ayse@example.com", "tap Submit Verification  Code");
			Assert.Contains("ALERT Warning: Password should have at least", Do("type Entry#2 000000", "type Entry#3 12", "type Entry#4 12", "tap Change Password"));
			Assert.Contains("ALERT Warning: Passwords do not match", Do("answer", "type Entry#3 2468", "type Entry#4 2469", "tap Change Password"));
			// The PINs now match, so the wrong code 000000 leads to the Uyarı alert, and the
			// stored PIN stays 1234.
			Assert.Contains("ALERT Uyarı:", Do("answer", "type Entry#4 2468", "tap Change Password"));
			Assert.Equal("1234", Backend.State.ByFamily("100001").Pin);
		}

		[Fact]
		public void ResetCodeBelongsToItsEmailAndIsUsedOnce()
		{
			using var client = new HttpClient();
			string Post(string path, string json) =>
				client.PostAsync(Backend.Master + path, new StringContent(json, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
			Post("User/SendCode", "{\"Email\":\"ayse@example.com\"}");
			var code = Backend.State.ResetCodes.Single().Code;

			// One code is refused for another household's e-mail, accepted once for its own, then
			// refused on reuse. The stored PIN comes from the single accepted reset.
			Assert.DoesNotContain("true", Post("User/ResetPassword", $"{{\"Code\":\"{code}\",\"Email\":\"mehmet@example.com\",\"NewPassword\":\"1111\",\"NewPasswordAgain\":\"1111\"}}"));
			Assert.Contains("true", Post("User/ResetPassword", $"{{\"Code\":\"{code}\",\"Email\":\"ayse@example.com\",\"NewPassword\":\"1111\",\"NewPasswordAgain\":\"1111\"}}"));
			Assert.DoesNotContain("true", Post("User/ResetPassword", $"{{\"Code\":\"{code}\",\"Email\":\"ayse@example.com\",\"NewPassword\":\"2222\",\"NewPasswordAgain\":\"2222\"}}"));
			Assert.Equal("1111", Backend.State.ByFamily("100001").Pin);
		}
	}
}
