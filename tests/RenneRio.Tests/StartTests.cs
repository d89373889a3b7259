using System.Diagnostics;
using System.IO;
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
		}

		[Fact]
		public void SignInChecksTheCodeThenThePin()
		{
			Start();

			Assert.Contains("ALERT Warning: Family code length must be 6 characters", Do("tap Login"));
			Do("answer Ok");
			Assert.Contains("ALERT Warning: Your password doesn't match", Do("type FamilyEntry 100001", "tap Login"));
		}

		[Fact]
		public void MaintenanceStatusExitsAfterTheAlert()
		{
			lock (Backend.State) Backend.State.AppStatus = "maintenance";
			var host = Path.Combine(Path.GetDirectoryName(typeof(Host.Phone).Assembly.Location), "Host.dll");
			var start = new ProcessStartInfo("dotnet", $"\"{host}\" --master {Backend.Master} --data \"{DataFolder}\"")
			{ RedirectStandardInput = true, RedirectStandardOutput = true };
			using var process = Process.Start(start);
			process.StandardInput.WriteLine("show");
			process.StandardInput.WriteLine("answer Ok");
			process.StandardInput.Close();
			var output = process.StandardOutput.ReadToEnd();
			process.WaitForExit();

			Assert.Contains("ALERT Warning: Our system is currently under maintenance", output);
			Assert.EndsWith("EXIT", output.TrimEnd());
		}
	}
}
