/*
 * Loads, saves and applies the process-wide proxy settings. UpdateWebProxy reads the settings file
 * into the shared proxyData, writing a default file if there is none. SetupProxy then turns those
 * settings into a WebProxy, installed as WebRequest.DefaultWebProxy and Network.proxy. When no
 * proxy results, a WPAD probe may look for a PAC file, and its outcome is saved back through
 * doWPADCheck and wpad.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using ZALRAZO.Core.Encryption;
using ZALRAZO.Core.Utils.IO;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Core.Utils.Log;
using ZALRAZO.Core.Events;

namespace ZALRAZO.Core.Utils.Network {
	public static class Proxy {
		private const string __PROXY_PSSWD = "ProxyPsswd";
		private const string __PROXY_LOGIN = "ProxyLogin";

		[Serializable]
		public struct ProxyUrlData {
			public string url;
			public int port;
			public ProxyUrlData(string url, int port) {
				this.url = url;
				this.port = port;
			}
		}

		/// <summary>
		/// Serialisable settings record; doWPADCheck is -1 before any WPAD probe, 1 once a probe
		/// found a PAC file, and 0 once the first probe found none.
		/// </summary>
		[Serializable]
		public class ProxyData {
			public string proxyURL { get; set; }
			public int doWPADCheck { get; set; } = -1;
			private string _wpad = null;
			public string wpad {
				get { return _wpad; }
				// A non-empty address sets the local-bypass flag and both credential flags to
				// false. SetAllValues and ReadFromJSONAsync assign those flags afterwards, so
				// their values override this reset.
				set {
					_wpad = value;
					if (!string.IsNullOrEmpty(value)) {
						bypassProxyOnLocal = false;
						useDefaultCredentials = false;
						defaultNetworkCredentials = false;
					}
				}
			}
			public string proxyLogin { get; set; }
			public string proxyPsswd { get; set; }
			public bool bypassProxyOnLocal { get; set; } = true;
			public bool useDefaultCredentials { get; set; } = false;
			public bool defaultNetworkCredentials { get; set; } = true;
			public bool discardWPAD  { get; private set; } = false;
			public List<ProxyUrlData> proxyUrlDatas { get; private set; }

			public ProxyData() {
				proxyUrlDatas = new List<ProxyUrlData>(10);
			}
			/// <summary>
			/// The copy shares the source's proxyUrlDatas list object, because SetAllValues assigns
			/// the reference.
			/// </summary>
			public ProxyData Clone() {
				ProxyData d = new ProxyData();
				d.SetAllValues(this);
				return d;
			}
			public void SetAllValues(ProxyData proxyData) {
				this.proxyUrlDatas = proxyData.proxyUrlDatas;
				proxyURL = proxyData.proxyURL;
				doWPADCheck = proxyData.doWPADCheck;
				// wpad is assigned before the three flags below, so the source's flag values win
				// over the reset done in the wpad setter.
				wpad = proxyData.wpad;
				proxyLogin = proxyData.proxyLogin;
				proxyPsswd = proxyData.proxyPsswd;
				bypassProxyOnLocal = proxyData.bypassProxyOnLocal;
				useDefaultCredentials = proxyData.useDefaultCredentials;
				defaultNetworkCredentials = proxyData.defaultNetworkCredentials;
				discardWPAD = proxyData.discardWPAD;
			}

			/// <summary>
			/// Overwrites every scalar field from the file but appends to proxyUrlDatas, so any
			/// entries already in the list stay ahead of those read. An empty stored login or
			/// password becomes an empty string without being decrypted.
			/// </summary>
			public async Task ReadFromJSONAsync(string path) {
				JSONNode node = JSON.JSON.Parse(await File.ReadAllTextAsync(path));
				this.proxyURL = (string)node["proxyURL"];
				doWPADCheck = node["doWPADCheck"].GetInt(-1);
				wpad = (string)node["wpad"];
				string value = (string)node["proxyLogin"];
				proxyLogin = string.IsNullOrEmpty(value) ? string.Empty : Encrypter.Decrypt(value, __PROXY_LOGIN);
				value = (string)node["proxyPsswd"];
				proxyPsswd = string.IsNullOrEmpty(value) ? string.Empty : Encrypter.Decrypt(value, __PROXY_PSSWD);
				bypassProxyOnLocal = node["bypassProxyOnLocal"].AsBool;
				useDefaultCredentials = node["useDefaultCredentials"].AsBool;
				defaultNetworkCredentials = node["defaultNetworkCredentials"].AsBool;
				discardWPAD = node["discardWPAD"].AsBool;

				JSONNode urlsNode = node["urls"].AsArray;
				for(int i = 0; i < urlsNode.count; i++) {
					JSONNode urlData = urlsNode[i].AsObject;
					proxyUrlDatas.Add(new ProxyUrlData(urlData["url"].value, urlData["port"].AsInt));
				}
			}
			/// <summary>
			/// An empty URL list is seeded with the built-in defaults before saving. Credentials
			/// are encrypted with the same key names that ReadFromJSONAsync decrypts with.
			/// </summary>
			public async Task WriteToJSONAsync(string path) {
				JSONNode node = new JSONClass();
				if (proxyUrlDatas.Count == 0)
					this.CreateDefaultProxyURLs();
				node["proxyURL"] = proxyURL;
				node["doWPADCheck"].AsInt = doWPADCheck;
				node["wpad"] = wpad;
				node["proxyLogin"] = string.IsNullOrEmpty(proxyLogin) ? string.Empty : Encrypter.Encrypt(proxyLogin, __PROXY_LOGIN);
				node["proxyPsswd"] = string.IsNullOrEmpty(proxyPsswd) ? string.Empty : Encrypter.Encrypt(proxyPsswd, __PROXY_PSSWD);
				node["bypassProxyOnLocal"].AsBool = bypassProxyOnLocal;
				node["useDefaultCredentials"].AsBool = useDefaultCredentials;
				node["defaultNetworkCredentials"].AsBool = defaultNetworkCredentials;
				node["discardWPAD"].AsBool = discardWPAD;

				JSONNode urlsNode = node["urls"].AsArray;
				for(int i = 0; i < proxyUrlDatas.Count; i++) {
					JSONClass urlData = urlsNode["urlData"].AsObject;
					urlData["url"] = proxyUrlDatas[i].url;
					urlData["port"].AsInt = proxyUrlDatas[i].port;
				}
				await File.WriteAllTextAsync(path, node.ToString(JSONFormat.prettyPrint));
			}

			private void CreateDefaultProxyURLs() {
				proxyUrlDatas.Add(new ProxyUrlData("proxy-a.schoolnet.example", 3128));
				proxyUrlDatas.Add(new ProxyUrlData("proxy-b.schoolnet.example", 8080));
				proxyUrlDatas.Add(new ProxyUrlData("proxy-c.schoolnet.example", 3128));
				proxyUrlDatas.Add(new ProxyUrlData("proxy-d.schoolnet.example", 8080));
				proxyUrlDatas.Add(new ProxyUrlData("proxy-e.schoolnet.example", 8033));
				proxyUrlDatas.Add(new ProxyUrlData("proxy-f.schoolnet.example", 3128));
				proxyUrlDatas.Add(new ProxyUrlData("192.168.1.1", 3128));
				proxyUrlDatas.Add(new ProxyUrlData("192.168.74.130", 8080));
				proxyUrlDatas.Add(new ProxyUrlData("172.16.31.254", 3128));
				proxyUrlDatas.Add(new ProxyUrlData("10.134.108.254", 3128));
			}
		}

		private static ZALRAZO.Core.Utils.Log.ILogger _logger = null;

		public static bool busy { get; private set; } = false;

		/// <summary>
		/// Builds the candidate PAC URLs: three on the bare wpad host, then three for each suffix
		/// of the machine's domain that has at least two labels. For domain a.b.c this adds
		/// wpad.a.b.c and wpad.b.c, giving 3 + 2×3 = 9 URLs; with no domain only the first three
		/// remain.
		/// </summary>
		static List<string> GetWPADUrls() {
			DateTime startTime = DateTime.Now;
			Network.LogMessage("Creating WPAD URls...", Network.LogType.Proxy);
			string domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName.Trim('\0');
			List<string> wpadUrls = new List<string> {
				"http://wpad/wpad.dat",
				"http://wpad/wpad.da",
				"http://wpad/proxy.pac"
			};
			if (!string.IsNullOrEmpty(domainName)) {
				string[] parts = domainName.Split('.');
				string start;
				string[] ends;
				for (int i = 0; i < parts.Length - 1; i++) {
					start = string.Format("http://wpad.{0}", parts[i]);
					for (int j = i + 1; j < parts.Length; j++) {
						start = string.Format("{0}.{1}", start, parts[j]);
					}
					ends = new string[] { "/wpad.dat", "/wpad.da", "/proxy.pac" };
					for (int j = 0; j < ends.Length; j++) {
						wpadUrls.Add(string.Format("{0}{1}", start, ends[j]));
					}
				}
			}
			Network.LogMessage($"...done in {(DateTime.Now - startTime).TotalSeconds} sec", Network.LogType.Proxy);
			return wpadUrls;
		}

		//Get the IP of our proxy
		public static async Task<string> GetWPADIPAsync() {
			// Tries the candidates in order and stops at the first that returns a non-empty body.
			// It then returns the proxy that this PAC URL selects for a fixed probe address. If
			// none answers, the result is an empty string.
			try {
				List<string> urls = GetWPADUrls();
				Network.URLData urlData;
				string page;
				for (int i = 0; i < urls.Count; i++) {
					urlData = new Network.URLData(urls[i]);
					Network.PrepareRequest(urlData, RequestType.GET);
					page = await Network.DoGetRequestAsync(urlData, Network.LogType.Proxy);
					if (!string.IsNullOrEmpty(page)) {
						return Network.GetProxyForUrlUsingPac("http://www.proxy-check.example", urls[i]);
					}
				}
			} catch (Exception e) {
				throw e;
			}
			return string.Empty;
		}

		public static WebProxy proxy { get; set; }
		public static NetworkCredential credentials { get; set; }
		/// <summary>
		/// Each read creates the all-users root directory if it is absent.
		/// </summary>
		public static string proxyFile {
			get {
				string path = PathEx.allUsersRootPath;
				if (!Directory.Exists(path))
					Directory.CreateDirectory(path);
				return PathEx.Normalize(Path.Combine(path, "proxy.json"));
			}
		}
		/// <summary>
		/// Shared by UpdateWebProxy, CheckWPADAsync and SetupProxy; null until ReadProxyURLs or
		/// CreateEmptyProxyData runs.
		/// </summary>
		public static ProxyData proxyData { get; private set; } = null;

		public static void CreateEmptyProxyData() {
			if(proxyData == null) {
				proxyData = new ProxyData();
			}
		}

		/// <summary>
		/// When parseFile is false, the loaded settings are reused unless none are loaded. The
		/// probe runs only when SetupProxy produced no proxy and the stored state is -1 or 1, so a
		/// stored 0 suppresses it.
		/// </summary>
		public static async Task UpdateWebProxy(bool parseFile = true, bool doWPADCheck = true) {
			busy = true;
			if (parseFile || proxyData == null) {
				await ReadProxyURLs();
			}
			bool useProxy = false;
			if (proxyData != null) {
				useProxy = SetupProxy() != null;
			}
			if (doWPADCheck && proxyData != null && !useProxy) {
				if (proxyData.doWPADCheck == 1 || proxyData.doWPADCheck == -1) {
					// -1: Never checked before this is the first time new pac file is set
					// 1: It was checked positive in a past check
					await CheckWPADAsync();
				}
			}
			busy = false;
		}

		/// <summary>
		/// proxyData is null while the file is read. A missing file is created and so receives the
		/// default URL list. Any exception leaves a new empty record in memory, which is not
		/// written.
		/// </summary>
		public static async Task ReadProxyURLs() {
			proxyData = null;
			try {
				if (File.Exists(proxyFile)) {
					proxyData = new ProxyData();
					await proxyData.ReadFromJSONAsync(proxyFile);
				} else {
					proxyData = new ProxyData();
					await proxyData.WriteToJSONAsync(proxyFile);
				}
			} catch (Exception) {
				proxyData = new ProxyData();
			}
		}

		/// <summary>
		/// A found address is applied and saved as state 1. A failed first probe is saved as 0. A
		/// failed probe after earlier success keeps state 1, so later updates probe again.
		/// </summary>
		private static async Task CheckWPADAsync() {
			proxyData.wpad = await GetWPADIPAsync();
			SetupProxy();
			if (!string.IsNullOrEmpty(proxyData.wpad)) {
				proxyData.doWPADCheck = 1;
				await proxyData.WriteToJSONAsync(proxyFile);
			} else {
				if (proxyData.doWPADCheck == -1) {
					proxyData.doWPADCheck = 0;
					await proxyData.WriteToJSONAsync(proxyFile);
				}
			}
		}

		private static WebProxy SetupProxy() {
			proxy = null;
			// A WPAD result takes precedence over the configured proxyURL.
			string proxyValue = string.IsNullOrEmpty(proxyData.wpad) ? proxyData.proxyURL : proxyData.wpad;
			if (!string.IsNullOrEmpty(proxyValue)) {
				// Explicit credentials are built only when both login and password are non-empty.
				credentials = (string.IsNullOrEmpty(proxyData.proxyLogin) || string.IsNullOrEmpty(proxyData.proxyPsswd)) ? null : new NetworkCredential(proxyData.proxyLogin, proxyData.proxyPsswd);
				proxy = new WebProxy(proxyValue, proxyData.bypassProxyOnLocal) {
					Credentials = credentials,
					UseDefaultCredentials = proxyData.useDefaultCredentials
				};
				// When this flag is set, the process's default network credentials replace any
				// explicit ones built above.
				if (proxyData.defaultNetworkCredentials) {
					proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
				}
			}
			// Installed even when null, which clears any earlier global proxy.
			WebRequest.DefaultWebProxy = proxy;
			Network.proxy = proxy;
			return proxy;
		}

		/// <summary>
		/// Cached only once a logger is obtained; while no ILogging implementation is registered,
		/// it returns null and retries on the next read.
		/// </summary>
		public static ILogger logger {
			get {
				if (_logger == null) {
					ILogging logging = Implementator.Get<ILogging>();
					if (logging != null) {
						_logger = logging.Get("UnityLogger", "NETWORK");
					}
				}
				return _logger;
			}
		}

		/// <summary>
		/// Calls to these helpers are compiled out unless DEBUG_NETWORK is defined where they are
		/// called.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG_NETWORK")]
		public static void Log(string format, params object[] paramList) {
			logger.Info(format, paramList);
		}
		[System.Diagnostics.Conditional("DEBUG_NETWORK")]
		public static void LogWarning(string format, params object[] paramList) {
			logger.Warn(format, paramList);
		}
		[System.Diagnostics.Conditional("DEBUG_NETWORK")]
		public static void LogError(string format, params object[] paramList) {
			logger.Error(format, paramList);
		}
		[System.Diagnostics.Conditional("DEBUG_NETWORK")]
		public static void LogException(Exception exception, string format, params object[] paramList) {
			logger.Exception(exception, format, paramList);
		}
	}
}
