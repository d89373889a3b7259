/*
 * Checks the app's first screens: the empty sign-in page, the order of the local checks on Login,
 * and the backend startup statuses that raise an alert and then end the run with EXIT.
 */
using Xunit;

namespace RenneRio.Tests
{
	public class StartTests : AppTest
	{
		[Fact]
		public void AppOpensOnTheSignInPage()
		{
			var shown = Start() + Do("show");

			Assert.Contains("PAGE UserLoginPage \"ALNERA i-mobile 1.0\"", shown);
			Assert.Contains("[FamilyEntry] Entry", shown);
			Assert.Contains("[PasswordEntry] Entry", shown);
			Assert.Contains("Button: Login", shown);
			Assert.Contains("Forgot Password?", shown);

			// With the backend gone, the app must still start and print no CRASH.
			Backend.Dispose();
			Assert.DoesNotContain("CRASH", Start() + Do("show"));
		}

		[Fact]
		public void SignInChecksTheCodeThenThePin()
		{
			Start();

			// The code length is checked before the PIN: an empty form fails on the code, and a
			// six-digit code with no PIN fails on the PIN.
			Assert.Contains("ALERT Warning: Family code length must be 6 characters", Do("tap Login"));
			Do("answer Ok");
			Assert.Contains("ALERT Warning: Your password doesn't match", Do("type FamilyEntry 100001", "tap Login"));
		}

		[Fact]
		public void MaintenanceStatusExitsAfterTheAlert()
		{
			lock (Backend.State) Backend.State.AppStatus = "maintenance";
			var output = RunHost("show", "answer Ok");

			Assert.Contains("ALERT Warning: Our system is currently under maintenance", output);
			Assert.EndsWith("EXIT", output.TrimEnd());
		}

		[Fact]
		public void NewerStoreVersionOpensTheStoreAndExits()
		{
			lock (Backend.State) Backend.State.StoreVersions["android"] = "2.0";

			var output = RunHost("answer Ok");

			Assert.Contains("ALERT Warning: A newer version of this app is available", output);
			Assert.Contains("STORE YOUR_ANDROID_PACKAGE_NAME", output);
			Assert.EndsWith("EXIT", output.TrimEnd());
		}
	}
}
