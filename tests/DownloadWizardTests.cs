using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.CSharp;
using Xunit;

namespace Garlanix.Download_Wizard.Tests
{
	// Serves each request on 127.0.0.1 through the given handler and counts the requests.
	sealed class Server : IDisposable
	{
		private HttpListener m_Listener = new HttpListener();
		public string Url = "http://127.0.0.1:" + FreePort() + "/";
		public int Requests;

		public Server(Action<HttpListenerResponse> respond)
		{
			m_Listener.Prefixes.Add(Url);
			m_Listener.Start();
			new Thread(delegate()
			{
				try
				{
					while (true)
					{
						HttpListenerContext context = m_Listener.GetContext();
						Interlocked.Increment(ref Requests);
						try { respond(context.Response); context.Response.Close(); } catch{}
					}
				}
				catch{}
			}) { IsBackground = true }.Start();
		}

		public static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		public void Dispose()
		{
			try { m_Listener.Close(); } catch{}
		}
	}

	// Drives the built program as a user does: mono on the Xvfb display, keys and clicks through xdotool.
	public class FormTests
	{
		static bool WaitFor(Func<bool> done)
		{
			for (int i = 0; i < 600; i++, Thread.Sleep(100))
				if (done())
					return true;
			return false;
		}

		static int Xdo(string args)
		{
			Process xdotool = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true });
			xdotool.StandardOutput.ReadToEnd();
			xdotool.WaitForExit();
			return xdotool.ExitCode;
		}

		static Process StartForm(string url)
		{
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + new Uri(typeof(DownloadThread).Assembly.CodeBase).LocalPath + "\" " + url + " SciWriter 2.3.4.5") { UseShellExecute = false };
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			// Mono now and then fails to open its window; a user would start it again.
			for (int tries = 1; ; tries++)
			{
				Process form = Process.Start(info);
				if (WaitFor(() => form.HasExited || Xdo("search --name \"SciWriter Update\" windowfocus") == 0) && !form.HasExited)
				{
					Thread.Sleep(1000);
					return form;
				}
				try { form.Kill(); } catch{}
				Assert.True(tries < 3);
			}
		}

		static void Stop(Process form, string saved)
		{
			if (!form.HasExited)
				form.Kill();
			File.Delete(saved);
		}

		[Fact]
		public void EnterDownloadsThenEnterInstalls()
		{
			string mark = Path.GetTempFileName(), setup = Path.GetTempFileName();
			File.Delete(mark);
			CompilerParameters options = new CompilerParameters { GenerateExecutable = true, OutputAssembly = setup };
			Assert.False(new CSharpCodeProvider().CompileAssemblyFromSource(options,
				"class Setup { static void Main() { System.IO.File.WriteAllText(@\"" + mark + "\", \"ran\"); } }").Errors.HasErrors);
			byte[] served = File.ReadAllBytes(setup);
			Array.Resize(ref served, served.Length + 2000000);
			using (Server server = new Server(response => response.OutputStream.Write(served, 0, served.Length)))
			{
				Process form = StartForm(server.Url + "wdf-setup.exe");
				try
				{
					Assert.Equal(0, Xdo("search --name \"^2.3.4.5$\""));
					Xdo("key Return");
					Assert.True(WaitFor(() => Xdo("search --name \"^Download Complete\"") == 0));
					Assert.Equal(served, File.ReadAllBytes("/wdf-setup.exe"));
					Xdo("key Return");
					Assert.True(form.WaitForExit(60000));
					Assert.Equal(0, form.ExitCode);
					Assert.True(WaitFor(() => File.Exists(mark)));
				}
				finally { Stop(form, "/wdf-setup.exe"); File.Delete(mark); File.Delete(setup); }
			}
		}

		[Fact]
		public void CancelEndsARunningDownload()
		{
			ManualResetEvent release = new ManualResetEvent(false);
			using (Server server = new Server(response => { response.ContentLength64 = 100000; response.OutputStream.Write(new byte[1000], 0, 1000); response.OutputStream.Flush(); release.WaitOne(); }))
			{
				Process form = StartForm(server.Url + "wdf-cancel.exe");
				try
				{
					Xdo("key Return");
					Assert.True(WaitFor(() => server.Requests == 1));
					Xdo("search --name \"^Cancel$\" mousemove --window %1 5 5 click 1");
					Assert.True(form.WaitForExit(60000));
					Assert.Equal(0, form.ExitCode);
					Assert.False(File.Exists("/wdf-cancel.exe"));
				}
				finally { release.Set(); Stop(form, "/wdf-cancel.exe"); }
			}
		}

		[Fact]
		public void EscapeClosesTheWindow()
		{
			Process form = StartForm("http://127.0.0.1:" + Server.FreePort() + "/wdf-escape.exe");
			try
			{
				Xdo("key Escape");
				Assert.True(form.WaitForExit(60000));
			}
			finally { Stop(form, "/wdf-escape.exe"); }
		}

		[Fact]
		public void NotFoundLeavesTheWindowOpenAndDownloadUsable()
		{
			using (Server server = new Server(response => response.StatusCode = 404))
			{
				Process form = StartForm(server.Url + "wdf-missing.exe");
				try
				{
					Xdo("key Return");
					Assert.True(WaitFor(() => server.Requests == 1));
					Thread.Sleep(2000);
					Xdo("key Return");
					Assert.True(WaitFor(() => server.Requests == 2));
					Assert.False(form.HasExited);
					Assert.False(File.Exists("/wdf-missing.exe"));
				}
				finally { Stop(form, "/wdf-missing.exe"); }
			}
		}
	}

	public class DownloadThreadTests
	{
		static List<int[]> Fetch(string url, out byte[] completed)
		{
			List<int[]> progress = new List<int[]>();
			byte[] data = null;
			DownloadThread thread = new DownloadThread();
			thread.DownloadUrl = url;
			thread.ProgressCallback += (bytesSoFar, totalBytes) => progress.Add(new int[] { bytesSoFar, totalBytes });
			thread.CompleteCallback += dataDownloaded => data = dataDownloaded;
			thread.Download();
			completed = data;
			return progress;
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void ReportsProgressAndCompletesWithTheBytes(bool chunked)
		{
			byte[] served = new byte[50000];
			new Random(1).NextBytes(served);
			using (Server server = new Server(response => { response.SendChunked = chunked; if (!chunked) response.ContentLength64 = served.Length; response.OutputStream.Write(served, 0, served.Length); }))
			{
				byte[] completed;
				List<int[]> progress = Fetch(server.Url + "file.exe", out completed);
				Assert.Equal(served, completed);
				Assert.Equal(served.Length, progress[progress.Count - 1][0]);
				for (int i = 0; i < progress.Count; i++)
				{
					Assert.Equal(chunked ? -1 : served.Length, progress[i][1]);
					Assert.True(i == 0 || progress[i][0] > progress[i - 1][0]);
				}
			}
		}

		[Fact]
		public void FailedOrCutShortRequestsReturnWithoutCompleting()
		{
			using (Server server = new Server(response => response.StatusCode = 404))
			{
				byte[] completed;
				Assert.Empty(Fetch(server.Url + "missing.exe", out completed));
				Assert.Null(completed);
			}
			using (Server server = new Server(response => { response.ContentLength64 = 100000; response.OutputStream.Write(new byte[1000], 0, 1000); response.Abort(); }))
			{
				byte[] completed;
				Fetch(server.Url + "cut-short.exe", out completed);
				Assert.Null(completed);
			}
		}
	}
}
