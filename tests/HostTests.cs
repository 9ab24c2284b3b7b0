/*
 * Runs the example host under mono in throwaway folders and checks its combined output and exit
 * code. Folder copies chosen build outputs into a new temp directory, and Run starts the
 * executable there and captures both streams. The cases cover a first run that leaves a proxy dll
 * beside the subassembly, reuse of that proxy when the template is gone or not newer, a failed
 * rebuild from a newer invalid template, and a missing template.
 */
namespace Subassembly.Tests
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using Xunit;

	// Each case runs the example in a fresh folder: the static constructor runs once per process.
	public class HostTests
	{
		/// <summary>
		/// Expected output is one line per job, in the order Example.cs invokes them.
		/// </summary>
		private const string Jobs =
			"EdgeKerb_D6.GetLogicalNames 1427c7b0831544e5a9f0cca6c5979109 13.4.1358.0\n" +
			"EdgeKerb_D6.GetInputParameters 1427c7b0831544e5a9f0cca6c5979109 13.4.1358.0\n" +
			"EdgeKerb_D6.GetOutputParameters 1427c7b0831544e5a9f0cca6c5979109 13.4.1358.0\n" +
			"EdgeKerb_D6.Draw 1427c7b0831544e5a9f0cca6c5979109 13.4.1358.0\n";

		private static string Folder(params string[] files)
		{
			// A new GUID name keeps each case's files apart from every other run.
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			foreach (string file in files)
				File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(dir, file));
			return dir;
		}

		private static string Run(string dir, out int exitCode)
		{
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "Example.exe") + "\"")
				{ UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			using (Process process = Process.Start(info))
			{
				// Stderr is read asynchronously while stdout is read to the end, so neither pipe
				// can fill and stall the child; error text is appended after the normal output.
				var errors = process.StandardError.ReadToEndAsync();
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				exitCode = process.ExitCode;
				return output + errors.Result;
			}
		}

		[Fact]
		public void JobsCallTheProxyBuiltBesideTheSubassembly()
		{
			string dir = Folder("Example.exe", "EdgeKerb_D6.dll", "ProxyDllTemplate.tpl");
			Assert.Equal(Jobs, Run(dir, out int exitCode));
			Assert.Equal(0, exitCode);
			Assert.True(File.Exists(Path.Combine(dir, "1427c7b0831544e5a9f0cca6c5979109_Proxy.dll")));
		}

		[Fact]
		public void ProxyIsKeptWithoutTemplateAndRebuiltOnlyWhenOlder()
		{
			string dir = Folder("Example.exe", "EdgeKerb_D6.dll", "ProxyDllTemplate.tpl");
			Run(dir, out int exitCode);
			string template = Path.Combine(dir, "ProxyDllTemplate.tpl");
			string proxy = Path.Combine(dir, "1427c7b0831544e5a9f0cca6c5979109_Proxy.dll");
			File.Delete(template);
			Assert.Equal(Jobs, Run(dir, out exitCode));
			Assert.Equal(0, exitCode);

			DateTime built = File.GetLastWriteTime(proxy);
			File.WriteAllText(template, "not C#");
			// Giving the proxy and the template the same timestamp leaves the template not newer,
			// so the invalid template is never compiled.
			File.SetLastWriteTime(proxy, built);
			File.SetLastWriteTime(template, built);
			Assert.Equal(Jobs, Run(dir, out exitCode));
			Assert.Equal(0, exitCode);

			// The template is now a minute newer than the proxy, so a rebuild from "not C#" is
			// attempted and fails.
			File.SetLastWriteTime(template, built.AddMinutes(1));
			Assert.Contains("Failed to compile assembly from source!", Run(dir, out exitCode));
			Assert.NotEqual(0, exitCode);
		}

		[Fact]
		public void MissingTemplateFailsTheTypeInitializer()
		{
			// With no template copied, the subassembly's static setup throws.
			string output = Run(Folder("Example.exe", "EdgeKerb_D6.dll"), out int exitCode);
			Assert.NotEqual(0, exitCode);
			Assert.Matches("TypeInitializationException.*ProxyDllTemplate\\.tpl", output);
		}
	}
}
