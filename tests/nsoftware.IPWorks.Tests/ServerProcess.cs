using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace nsoftware.IPWorks.Tests
{
	/// <summary>
	/// A Debian server (slapd, prosody) run by a test as its own process, on a free 127.0.0.1 port,
	/// with its config in a temporary folder; Dispose stops it and removes the folder.
	/// </summary>
	internal sealed class ServerProcess : IDisposable
	{
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "ipworks-" + Guid.NewGuid().ToString("N"));
		public readonly int Port = IpdaemonTests.FreePort();
		private Process process;

		public ServerProcess(params string[] subfolders)
		{
			Directory.CreateDirectory(Folder);
			foreach (string subfolder in subfolders)
			{
				Directory.CreateDirectory(Path.Combine(Folder, subfolder));
			}
		}

		/// <summary>
		/// Writes a file of the folder, with &lt;dir&gt; and &lt;port&gt; in the text standing for the
		/// folder and the port, and gives its path.
		/// </summary>
		public string Write(string name, string text)
		{
			string path = Path.Combine(Folder, name);
			File.WriteAllText(path, text.Replace("<dir>", Folder).Replace("<port>", Port.ToString()));
			return path;
		}

		/// <summary>
		/// Runs a command of the server to its end.
		/// </summary>
		public void Run(string file, string arguments)
		{
			using (Process run = Process.Start(Info(file, arguments)))
			{
				string output = run.StandardOutput.ReadToEnd() + run.StandardError.ReadToEnd();
				run.WaitForExit();
				Assert.True(run.ExitCode == 0, file + " " + arguments + ": " + output);
			}
		}

		/// <summary>
		/// Starts the server and returns once its port accepts a connection.
		/// </summary>
		public void Start(string file, string arguments)
		{
			process = Process.Start(Info(file, arguments));
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();
			Stopwatch waited = Stopwatch.StartNew();
			while (true)
			{
				Assert.False(process.HasExited, file + " exited with " + (process.HasExited ? process.ExitCode : 0));
				try
				{
					using (TcpClient probe = new TcpClient())
					{
						probe.Connect(IPAddress.Loopback, Port);
						return;
					}
				}
				catch (SocketException)
				{
					Assert.True(waited.Elapsed < TimeSpan.FromSeconds(60), file + " did not listen on " + Port);
					Thread.Sleep(50);
				}
			}
		}

		private static ProcessStartInfo Info(string file, string arguments)
		{
			return new ProcessStartInfo(file, arguments)
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
		}

		public void Dispose()
		{
			if (process != null && !process.HasExited)
			{
				process.Kill();
				process.WaitForExit();
			}
			try
			{
				Directory.Delete(Folder, true);
			}
			catch (IOException)
			{
			}
		}
	}
}
