using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using ZALRAZO.Core.Utils.Network;
using Xunit;

namespace ZALRAZO.Tests.Core
{
	public class ProxyTests
	{
		[Fact]
		public async Task SettingsFileRoundTripsWithEncryptedLogin()
		{
			string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".json");
			try
			{
				var saved = new Proxy.ProxyData { proxyURL = "http://127.0.0.1:3128", proxyLogin = "jdoe", proxyPsswd = "s3cret!", doWPADCheck = 0 };
				// Setting wpad after the flag would wipe it, so the flag is set last.
				saved.wpad = "http://127.0.0.1:8080";
				saved.useDefaultCredentials = true;
				await saved.WriteToJSONAsync(path);

				string text = File.ReadAllText(path);
				// The login and password must not appear in clear in the file.
				Assert.StartsWith("{\n    \"proxyURL\": \"http://127.0.0.1:3128\",\n    \"doWPADCheck\": 0,", text); // JSONFormat.prettyPrint
				Assert.DoesNotContain("s3cret!", text);
				Assert.DoesNotContain("jdoe", text);

				var read = new Proxy.ProxyData();
				await read.ReadFromJSONAsync(path);
				Assert.Equal("http://127.0.0.1:3128", read.proxyURL);
				Assert.Equal("jdoe", read.proxyLogin);
				Assert.Equal("s3cret!", read.proxyPsswd);
				Assert.Equal(0, read.doWPADCheck);
				Assert.Equal("http://127.0.0.1:8080", read.wpad);
				// The flags are read after wpad, so its setter does not wipe them.
				Assert.True(read.useDefaultCredentials);
				Assert.False(read.bypassProxyOnLocal);
				// The read data holds ten proxy URL entries, though none were set on the saved
				// object.
				Assert.Equal(10, read.proxyUrlDatas.Count);
				Assert.Equal(new Proxy.ProxyUrlData("proxy-b.schoolnet.example", 8080), read.proxyUrlDatas[1]);
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void PacScriptChoosesTheProxyWithItsHelperFunctions()
		{
			string root = Directory.CreateTempSubdirectory().FullName;
			File.WriteAllText(Path.Combine(root, "proxy.pac"), "function FindProxyForURL(url, host) {\n" +
				"  if (isPlainHostName(host) || dnsDomainIs(host, '.intranet.example') || isInNet(host, '10.0.0.0', '255.0.0.0')) return 'DIRECT';\n" +
				"  if (shExpMatch(url, 'http://*.proxy-check.example/*') && weekdayRange('SUN', 'SAT')) return 'PROXY 127.0.0.1:3128; DIRECT';\n" +
				"  return 'DIRECT';\n}\n");
			var free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			// The listener only borrows a free port from the system. It is stopped so the content
			// server can bind that port.
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			using (HttpListener server = ContentServer.Start(port, root))
			{
				string pac = $"http://127.0.0.1:{port}/proxy.pac";
				Assert.Equal("http://127.0.0.1:3128", Network.GetProxyForUrlUsingPac("http://www.proxy-check.example/", pac));
				// A DIRECT result gives an empty string.
				Assert.Equal(string.Empty, Network.GetProxyForUrlUsingPac("http://wiki.intranet.example/", pac));
				Assert.Equal(string.Empty, Network.GetProxyForUrlUsingPac("http://10.1.2.3/", pac));
				// A PAC file that cannot be fetched also gives an empty string.
				Assert.Equal(string.Empty, Network.GetProxyForUrlUsingPac("http://www.proxy-check.example/", $"http://127.0.0.1:{port}/missing.pac"));
			}
			Directory.Delete(root, true);
		}

		[Fact]
		public async Task EmptyLoginStaysEmptyAndMissingCheckFlagDefaults()
		{
			string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".json");
			try
			{
				// The file has an empty login, no password, no doWPADCheck and an empty URL list.
				File.WriteAllText(path, "{\"proxyLogin\":\"\",\"urls\":[]}");
				var read = new Proxy.ProxyData();
				await read.ReadFromJSONAsync(path);
				Assert.Equal(string.Empty, read.proxyLogin);
				Assert.Equal(string.Empty, read.proxyPsswd);
				// A missing doWPADCheck reads as -1, not 0.
				Assert.Equal(-1, read.doWPADCheck);
				Assert.Null(read.proxyURL);
				Assert.Empty(read.proxyUrlDatas);
			}
			finally
			{
				File.Delete(path);
			}
		}
	}
}
