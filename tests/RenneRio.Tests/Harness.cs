using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Host;
using Microsoft.AspNetCore.Builder;
using RenneRio.Stubs.Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenneRio.Tests
{
	/// <summary>
	/// The backend stand-in, started in process on a loopback port with the seed's state.
	/// </summary>
	public sealed class Backend : IDisposable
	{
		readonly WebApplication app;
		public string Url { get; }
		public string Master => Url + "/master/";
		public StandInState State { get; }

		public Backend()
		{
			app = ServerStandIn.Build(new[] { "--urls", "http://127.0.0.1:0" });
			State = ServerStandIn.State;
			app.StartAsync().GetAwaiter().GetResult();
			Url = app.Urls.First().TrimEnd('/');
		}

		public void Dispose() => app.StopAsync().GetAwaiter().GetResult();
	}

	/// <summary>
	/// A test that uses the app as a person would: a fresh backend and a fresh phone for each
	/// test, and the host's commands.
	/// </summary>
	public abstract class AppTest : IDisposable
	{
		protected readonly Backend Backend = new Backend();
		protected readonly string DataFolder = Path.Combine(Path.GetTempPath(), "renne-" + Guid.NewGuid().ToString("N"));
		protected Phone Phone;

		protected AppTest()
		{
			Directory.CreateDirectory(DataFolder);
		}

		/// <summary>Starts the app (again, keeping the phone's saved data), online or not; returns what it showed.</summary>
		protected string Start(string os = "Android", bool offline = false, string master = null)
		{
			Phone?.Dispose();
			Phone = Program.CreatePhone(master ?? Backend.Master, os, DataFolder, TextWriter.Null);
			StandIns.Phone.IsConnected = !offline;
			return string.Join("\n", Phone.Start());
		}

		/// <summary>Runs the commands one after another; returns all the lines they showed.</summary>
		protected string Do(params string[] commands) =>
			string.Join("\n", commands.SelectMany(c => Phone.Run(c)));

		protected string SignIn(string familyCode = "100001", string pin = "1234") =>
			Do("type FamilyEntry " + familyCode, "type PasswordEntry " + pin, "tap Login");

		/// <summary>
		/// Runs the host as its own process, for the jobs that end the app (Environment.Exit);
		/// returns all that it printed.
		/// </summary>
		protected string RunHost(params string[] commands)
		{
			var host = Path.Combine(Path.GetDirectoryName(typeof(Phone).Assembly.Location), "Host.dll");
			var start = new ProcessStartInfo("dotnet", $"\"{host}\" --master {Backend.Master} --data \"{DataFolder}\"")
			{ RedirectStandardInput = true, RedirectStandardOutput = true };
			using var process = Process.Start(start);
			foreach (var command in commands)
				process.StandardInput.WriteLine(command);
			process.StandardInput.Close();
			var output = process.StandardOutput.ReadToEnd();
			process.WaitForExit();
			return output;
		}

		public void Dispose()
		{
			Phone?.Dispose();
			Backend.Dispose();
			try { Directory.Delete(DataFolder, true); } catch (IOException) { }
		}
	}
}
