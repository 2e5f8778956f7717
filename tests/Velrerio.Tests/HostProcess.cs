using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Velrerio.Tests
{
	/// <summary>
	/// The start as its own process on a data folder, as the README runs it, typed to over stdin. Every wait is bounded
	/// (a slow machine makes it slower, a start that never gets there fails the test); disposing ends the process.
	/// </summary>
	public sealed class HostProcess : IDisposable
	{
		/// <summary>Seconds the start may take to answer the commands of one send, or to quit.</summary>
		const int ANSWER_SECONDS = 300;

		readonly Process m_process;

		/// <summary>Every line the start printed so far.</summary>
		public List<string> Output { get; } = new List<string>();

		public HostProcess(string data)
		{
			ProcessStartInfo info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
			info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
			info.Environment[VelrerioHost.Scenes.ENV_DATA] = data;
			info.Environment.Remove(VelrerioHost.Scenes.ENV_SERVER);
			m_process = Process.Start(info);
		}

		/// <summary>Types the commands into the start, and a last unknown one; the lines it prints until it answers that one.</summary>
		public List<string> send(params string[] commands)
		{
			foreach (string command in commands.Append("sync"))
			{
				m_process.StandardInput.WriteLine(command);
			}
			Stopwatch watch = Stopwatch.StartNew();
			List<string> lines = new List<string>();
			for (string line = read_line(watch, commands); line != "> unknown command: sync"; line = read_line(watch, commands))
			{
				lines.Add(line);
			}
			return lines;
		}

		string read_line(Stopwatch watch, string[] commands)
		{
			Task<string> read = m_process.StandardOutput.ReadLineAsync();
			Assert.True(read.Wait(TimeSpan.FromSeconds(Math.Max(0, ANSWER_SECONDS - watch.Elapsed.TotalSeconds))), "no answer to " + string.Join(", ", commands) + " in " + ANSWER_SECONDS + " s");
			Assert.True(read.Result != null, "the start ended: " + string.Join("\n", Output.TakeLast(20)));
			Output.Add(read.Result);
			return read.Result;
		}

		/// <summary>
		/// Runs the start a second at a time until show prints what the next step needs (at most the seconds, then the
		/// test fails with what it shows); what show printed last.
		/// </summary>
		public List<string> show_until(Func<List<string>, bool> done, string what, int seconds = ANSWER_SECONDS)
		{
			Stopwatch watch = Stopwatch.StartNew();
			List<string> shown = send("show");
			while (!done(shown))
			{
				Assert.True(watch.Elapsed.TotalSeconds < seconds, "no " + what + " in " + seconds + " s: " + string.Join("\n", shown.Where(x => x.StartsWith("> ") && !x.StartsWith(">   "))));
				shown = send("wait 1", "show");
			}
			return shown;
		}

		/// <summary>Quits the start and waits until it has ended.</summary>
		public void quit()
		{
			m_process.StandardInput.WriteLine("quit");
			m_process.StandardInput.Close();
			Task<string> rest = m_process.StandardOutput.ReadToEndAsync();
			Assert.True(rest.Wait(TimeSpan.FromSeconds(ANSWER_SECONDS)) && m_process.WaitForExit(ANSWER_SECONDS * 1000), "the start did not quit");
			Output.AddRange(rest.Result.Split('\n'));
		}

		public void Dispose()
		{
			if (!m_process.HasExited)
			{
				m_process.Kill(true);
			}
			m_process.Dispose();
		}
	}
}
