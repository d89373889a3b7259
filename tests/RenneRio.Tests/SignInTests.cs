/*
 * Checks sign-in end to end: credentials and terms against the test backend, the saved session
 * across restarts, and the app's fallbacks when the backend is offline, answers with an empty body
 * or has a skewed clock. Changes to Backend.State are made while holding its lock. The last test
 * calls the API directly, without the app.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Xunit;

namespace RenneRio.Tests
{
	public class SignInTests : AppTest
	{
		[Fact]
		public void SignInShowsTheHouseholdsPanels()
		{
			Start();
			SignIn();
			var shown = Do("show");

			Assert.Contains("PAGE WelcomePage", shown);
			Assert.Contains("Label: Welcome Yılmaz", shown);
			Assert.Contains("[list] #0: Food consumption", shown);
			Assert.Contains("Ramadan table", shown);
			Assert.Contains("[lbl_userInfo] Label: Welcome Ayşe Yılmaz", shown);
			Assert.Contains("Sign out", shown);
		}

		[Fact]
		public void WrongPinIsRefused()
		{
			Start();

			Assert.Contains("ALERT Error: Unsucessfull. Please enter correct", SignIn(pin: "9999"));
			Assert.Contains("PAGE UserLoginPage", Do("answer Ok", "show"));
		}

		[Fact]
		public void TermsMustBeAcceptedOnce()
		{
			Start();
			SignIn("100002", "5678");
			Assert.Contains("Panel terms (2nd edition)", Do("show"));

			// Accept is refused with a warning until the sw_acceptedTerms switch is on.
			Assert.Contains("ALERT Warning: Please turn on the switch", Do("tap Accept"));
			Do("answer OK", "toggle sw_acceptedTerms", "tap Accept");
			Assert.Contains("PAGE WelcomePage", Do("show"));
			Assert.True(Backend.State.ByFamily("100002").AcceptedTerms);

			Do("tap Sign out");
			// Once the terms are recorded, a second sign-in of the same family must go straight to
			// the welcome page.
			SignIn("100002", "5678");
			Assert.Contains("PAGE WelcomePage", Do("show"));
		}

		[Fact]
		public void RestartSignsInUntilLogOut()
		{
			Start();
			SignIn();

			// Start alone, without SignIn, must land on the welcome page while the session lasts,
			// and on the sign-in page after sign out.
			Assert.Contains("PAGE WelcomePage", Start() + Do("show"));
			Assert.Contains("PAGE UserLoginPage", Do("tap Sign out", "show"));
			Assert.Contains("PAGE UserLoginPage", Start() + Do("show"));
		}

		[Fact]
		public void OfflineStartWithOfflineUseWarnsAndGoesOn()
		{
			lock (Backend.State) Backend.State.ByFamily("100001").WorksOffline = true;
			Start();
			SignIn();

			var shown = Start(offline: true) + Do("answer Ok", "show");

			Assert.Contains("ALERT Warning: No intenet connection. You can continue", shown);
			Assert.Contains("PAGE WelcomePage", shown);

			// Online, a changed PIN must refuse the saved sign-in. So must a server whose Login
			// returns a bare 200 with no body.
			lock (Backend.State) Backend.State.ByFamily("100001").Pin = "4321";
			Assert.Contains("ALERT Error: Unsucessfull", Start() + Do("show"));
			// Port 0 lets the OS pick a free port; the bound address is read from Urls after
			// StartAsync.
			using var empty = WebApplication.Create(new[] { "--urls", "http://127.0.0.1:0" });
			empty.MapPost("/master/Login", () => Results.Ok());
			empty.StartAsync().Wait();
			Assert.Contains("ALERT Error: Unsucessfull", Start(master: empty.Urls.First() + "/master/") + Do("show"));
			// With the backend disposed, the family set above to work offline must still reach the
			// welcome page.
			Backend.Dispose();
			Assert.Contains("PAGE WelcomePage", Start() + Do("show"));
		}

		[Fact]
		public void ServerClockOffByAnHourExits()
		{
			lock (Backend.State) Backend.State.ClockSkew = TimeSpan.FromHours(1);

			var output = RunHost("type FamilyEntry 100001", "type PasswordEntry 1234", "tap Login", "answer Ok");

			Assert.Contains("ALERT Error: Please set your device to 24-hour mode", output);
			Assert.EndsWith("EXIT", output.TrimEnd());
		}

		[Fact]
		public void HouseholdApiRefusesATokenItDidNotIssue()
		{
			using var client = new HttpClient();
			client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", "made-up");

			var answer = client.GetAsync(Backend.Url + "/api/GetUserData").Result;

			Assert.Equal(HttpStatusCode.Unauthorized, answer.StatusCode);
		}
	}
}
