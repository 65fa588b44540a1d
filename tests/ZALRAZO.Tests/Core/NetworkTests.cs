using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ZALRAZO.Core.Utils.Network;
using Xunit;

namespace ZALRAZO.Tests.Core
{
	public class NetworkTests
	{
		private static int FreePort()
		{
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		private static HttpListener Serve(int port, byte[] body)
		{
			var listener = new HttpListener();
			listener.Prefixes.Add($"http://127.0.0.1:{port}/");
			listener.Start();
			Task.Run(async () =>
			{
				while (listener.IsListening)
				{
					HttpListenerContext ctx;
					try { ctx = await listener.GetContextAsync(); } catch { return; }
					if (Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath) == "/news file.json")
					{
						ctx.Response.ContentLength64 = body.Length;
						if (ctx.Request.HttpMethod != "HEAD") ctx.Response.OutputStream.Write(body, 0, body.Length);
					}
					else ctx.Response.StatusCode = 404;
					ctx.Response.Close();
				}
			});
			return listener;
		}

		[Fact]
		public async Task GetFileTaskDownloadsOrLeavesNoFile()
		{
			int port = FreePort();
			byte[] body = Encoding.UTF8.GetBytes("{\"news\":[]}");
			string dest = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			using (HttpListener listener = Serve(port, body))
			{
				try
				{
					HttpStatusCode status = 0;
					float progress = 0;
					await Network.GetFileTask(new Network.URLData($"http://127.0.0.1:{port}/news file.json"), dest, s => status = s, (r, v, got, total) => progress = v);
					Assert.Equal(HttpStatusCode.OK, status);
					Assert.Equal(1f, progress);
					Assert.Equal(body, File.ReadAllBytes(dest));
					File.Delete(dest);

					await Network.GetFileTask(new Network.URLData($"http://127.0.0.1:{port}/missing.json"), dest, s => status = s);
					Assert.Equal(HttpStatusCode.NotFound, status);
					Assert.False(File.Exists(dest));
				}
				finally
				{
					listener.Stop();
					File.Delete(dest);
				}
			}
		}

		[Fact]
		public async Task CheckReportsReachabilityAndAlwaysValidates()
		{
			int port = FreePort();
			using (HttpListener listener = Serve(port, new byte[1]))
			{
				var ok = new Network.URLData($"http://127.0.0.1:{port}/news file.json");
				bool? reported = null;
				ok.OnURLValidated += r => reported = r;
				await Network.CheckForInternetConnectionTaskAsync(ok, false);
				Assert.True(ok.isReachable);
				Assert.True(reported);
				listener.Stop();
			}
			var closed = new Network.URLData($"http://127.0.0.1:{port}/news file.json");
			await Network.CheckForInternetConnectionTaskAsync(closed);
			Assert.True(closed.urlValidated);
			Assert.False(closed.isReachable);
			Assert.NotNull(closed.statistic.error);
		}
	}
}
