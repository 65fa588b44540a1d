using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using Jint;
using ZALRAZO.Core.Utils.IO;
using ZALRAZO.Core.Utils.JSON;

namespace ZALRAZO.Core.Utils.Network
{
    /// <summary>
    /// HTTP checks and downloads through the proxy chosen by Proxy, with a network log file and per-request statistics.
    /// </summary>
    public static class Network
    {
        public enum LogType { Default, Request, Download, Proxy }

        public delegate void ProgressEvent(string applicationReference, float value, long bytesReceived, long totalBytesToReceive);
        public delegate void URLValidatedEvent(bool isReachable);

        public class Statistic
        {
            public string url;
            public RequestType requestType;
            public DateTime start;
            public DateTime end;
            public long fileSize;
            public HttpStatusCode statusCode;
            public string error;
            public bool timeout;
        }

        public class URLData
        {
            public string url { get; private set; }
            public string remoteURL { get; private set; }
            public RequestType requestType { get; internal set; }
            public Statistic statistic { get; private set; }
            /// <summary>False until a check has ended; isReachable is meaningful only after that.</summary>
            public bool urlValidated { get; private set; }
            public bool isReachable { get; private set; }
            public event URLValidatedEvent OnURLValidated;

            public URLData(string url, RequestType requestType = RequestType.download)
            {
                this.url = url;
                this.requestType = requestType;
                // A null url leaves remoteURL null instead of throwing.
                remoteURL = url == null ? null : url.ConvertToRemoteURL();
                // The clock starts at construction; PrepareRequest restarts it.
                statistic = new Statistic { url = remoteURL, requestType = requestType, start = DateTime.Now };
            }

            /// <summary>For a coroutine: yields each frame until the check has ended.</summary>
            public IEnumerator WaitForValidation()
            {
                // The flag is checked once per frame.
                while (!urlValidated)
                    yield return null;
            }

            internal void Validate(bool reachable)
            {
                // isReachable is set before urlValidated so code polling urlValidated reads the
                // final value.
                isReachable = reachable;
                urlValidated = true;
                OnURLValidated?.Invoke(reachable);
            }
        }

        /// <summary>
        /// One lock guards the log file, the kept statistics and the tracked token sources.
        /// </summary>
        private static readonly object _lock = new object();
        private static readonly List<Statistic> _statistics = new List<Statistic>();
        private static readonly HashSet<CancellationTokenSource> _sources = new HashSet<CancellationTokenSource>();

        public static WebProxy proxy { get; set; }
        public static string logFile => PathEx.CombineAndNormalize(PathEx.allUsersRootPath, "network.log");
        public static string statisticsFile => PathEx.CombineAndNormalize(PathEx.allUsersRootPath, "networkStatistics.json");

        /// <summary>Spaces are the only characters a stored URL may hold that a request cannot carry.</summary>
        public static string ConvertToRemoteURL(this string url)
        {
            // Other characters pass unchanged: "a b c" gives "a%20b%20c". A null url throws.
            return url.Replace(" ", "%20");
        }

        private static HttpClient CreateClient(TimeSpan timeout)
        {
            // With no proxy set, proxying is turned off entirely, the system proxy included.
            var handler = new HttpClientHandler { Proxy = proxy, UseProxy = proxy != null };
            // The client owns the handler and disposes it with itself.
            return new HttpClient(handler, true) { Timeout = timeout };
        }

        public static void LogMessage(string message, LogType logType = LogType.Default)
        {
            lock (_lock)
            {
                try
                {
                    // Any file error is swallowed, so logging never throws into a request.
                    Directory.CreateDirectory(Path.GetDirectoryName(logFile));
                    File.AppendAllText(logFile, $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}][{logType}] {message}{Environment.NewLine}");
                }
                catch (Exception) { }
            }
        }

        public static void ClearNetworkLogFile()
        {
            lock (_lock)
            {
                try { if (File.Exists(logFile)) File.Delete(logFile); }
                catch (Exception) { }
            }
        }

        public static void OpenLogFile()
        {
            PathEx.Open(logFile);
        }

        /// <summary>Starts the statistic of a request; without a type the URLData keeps its own.</summary>
        public static void PrepareRequest(URLData data, RequestType? requestType = null)
        {
            if (requestType.HasValue) data.requestType = requestType.Value;
            data.statistic.requestType = data.requestType;
            // Restarting here leaves the time between construction and the request out of the
            // duration.
            data.statistic.start = DateTime.Now;
            LogMessage($"{data.requestType} {data.remoteURL}", LogType.Request);
        }

        /// <summary>Ends the statistic of a request and keeps it for ExportAllStatistics.</summary>
        public static void FinalizeOperation(URLData data)
        {
            Statistic s = data.statistic;
            s.end = DateTime.Now;
            // The Statistic is kept by reference; finalizing the same URLData twice keeps it
            // twice.
            lock (_lock) _statistics.Add(s);
            // statusCode prints 0 when no answer came.
            LogMessage($"{s.requestType} {s.url} status={(int)s.statusCode} size={s.fileSize} time={(s.end - s.start).TotalMilliseconds:0}ms" + (s.error != null ? $" error={s.error}" : string.Empty) + (s.timeout ? " timeout" : string.Empty));
        }

        /// <summary>Writes the kept statistics to statisticsFile and forgets them.</summary>
        public static void ExportAllStatistics()
        {
            var root = new JSONArray();
            lock (_lock)
            {
                foreach (Statistic s in _statistics)
                {
                    // Index count is always one past the end, so each statistic gets a new entry.
                    JSONClass n = root[root.count].AsObject;
                    n["url"] = s.url;
                    n["requestType"] = s.requestType.ToString();
                    // The "o" format keeps the local time's offset.
                    n["start"] = s.start.ToString("o");
                    n["durationMs"].AsDouble = (s.end - s.start).TotalMilliseconds;
                    n["fileSize"].AsLong = s.fileSize;
                    n["statusCode"].AsInt = (int)s.statusCode;
                    if (s.error != null) n["error"] = s.error;
                    n["timeout"].AsBool = s.timeout;
                }
                // The statistics are dropped even if writing the file below fails.
                _statistics.Clear();
            }
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(statisticsFile));
                // Each export replaces the previous file.
                File.WriteAllText(statisticsFile, root.ToString(JSONFormat.prettyPrint));
            }
            catch (Exception e) { LogMessage("Cannot export statistics: " + e.Message); }
        }

        public static CancellationTokenSource GetNewCancellationTokenSource()
        {
            var source = new CancellationTokenSource();
            // Every source is tracked so CancelAsync can reach it; each must be given back through
            // ReleaseCancellationToken.
            lock (_lock) _sources.Add(source);
            return source;
        }

        public static void ReleaseCancellationToken(CancellationTokenSource source)
        {
            // Removing under the lock before Dispose keeps CancelAsync from touching a disposed
            // source.
            lock (_lock) _sources.Remove(source);
            source.Dispose();
        }

        /// <summary>Cancels every request still running.</summary>
        public static void CancelAsync()
        {
            lock (_lock)
            {
                foreach (CancellationTokenSource source in _sources)
                    source.Cancel();
            }
        }

        private static void RecordError(URLData data, Exception e)
        {
            data.statistic.error = e.Message;
            // HttpClient reports its Timeout as a TaskCanceledException, so that type counts as a
            // timeout.
            data.statistic.timeout = e is TaskCanceledException || e is TimeoutException;
        }

        /// <summary>GET of a page as text; an empty string when it fails.</summary>
        public static async Task<string> DoGetRequestAsync(URLData data, LogType logType = LogType.Default)
        {
            // There is no PrepareRequest here; the duration counts from construction or the
            // caller's own PrepareRequest.
            var source = GetNewCancellationTokenSource();
            try
            {
                // GetAsync buffers the body, so the 10 s limit covers reading it too.
                using (HttpClient client = CreateClient(TimeSpan.FromSeconds(10)))
                using (HttpResponseMessage response = await client.GetAsync(data.remoteURL, source.Token))
                {
                    data.statistic.statusCode = response.StatusCode;
                    // A failing status records its code but no error text.
                    if (!response.IsSuccessStatusCode) return string.Empty;
                    string page = await response.Content.ReadAsStringAsync();
                    // The size counts characters, not bytes.
                    data.statistic.fileSize = page.Length;
                    return page;
                }
            }
            catch (Exception e)
            {
                RecordError(data, e);
                LogMessage($"GET {data.remoteURL} failed: {e.Message}", logType);
                return string.Empty;
            }
            finally
            {
                // Runs on every return path, so each GET is released and recorded once.
                ReleaseCancellationToken(source);
                FinalizeOperation(data);
            }
        }

        /// <summary>The standard PAC helper functions; dnsResolve, myIpAddress and alert come from Network.</summary>
        private const string __PAC_HELPERS = @"
var __days = ['SUN', 'MON', 'TUE', 'WED', 'THU', 'FRI', 'SAT'], __months = ['JAN', 'FEB', 'MAR', 'APR', 'MAY', 'JUN', 'JUL', 'AUG', 'SEP', 'OCT', 'NOV', 'DEC'];
function isPlainHostName(host) { return host.indexOf('.') < 0; }
function dnsDomainIs(host, domain) { return host.length >= domain.length && host.substring(host.length - domain.length) == domain; }
function localHostOrDomainIs(host, hostdom) { return host == hostdom || hostdom.lastIndexOf(host + '.', 0) == 0; }
function isResolvable(host) { return dnsResolve(host) != null; }
function dnsDomainLevels(host) { return host.split('.').length - 1; }
function convert_addr(ip) { var b = ip.split('.'); return ((b[0] << 24) | (b[1] << 16) | (b[2] << 8) | b[3]) >>> 0; }
function isInNet(host, pattern, mask) { var ip = /^\d+\.\d+\.\d+\.\d+$/.test(host) ? host : dnsResolve(host); return ip != null && (convert_addr(ip) & convert_addr(mask)) >>> 0 == (convert_addr(pattern) & convert_addr(mask)) >>> 0; }
function shExpMatch(str, shexp) { return new RegExp('^' + shexp.replace(/[.+^$(){}|\[\]\\]/g, '\\$&').replace(/\*/g, '.*').replace(/\?/g, '.') + '$').test(str); }
function __now(a) { var t = new Date(), g = a[a.length - 1] == 'GMT'; if (g) a.pop(); return g ? { wd: t.getUTCDay(), d: t.getUTCDate(), m: t.getUTCMonth(), y: t.getUTCFullYear(), t: [t.getUTCHours(), t.getUTCMinutes(), t.getUTCSeconds()] } : { wd: t.getDay(), d: t.getDate(), m: t.getMonth(), y: t.getFullYear(), t: [t.getHours(), t.getMinutes(), t.getSeconds()] }; }
function __in(v, lo, hi) { return lo <= hi ? v >= lo && v <= hi : v >= lo || v <= hi; }
function __date(p, n) { var y = 0, m = 0, d = 0, ny = 0, nm = 0, nd = 0; for (var i = 0; i < p.length; i++) { if (typeof p[i] == 'string') { m = __months.indexOf(p[i]) + 1; nm = n.m + 1; } else if (p[i] > 31) { y = p[i]; ny = n.y; } else { d = p[i]; nd = n.d; } } return [y * 10000 + m * 100 + d, ny * 10000 + nm * 100 + nd]; }
function __secs(p) { var r = 0; for (var i = 0; i < 3; i++) r = r * 60 + (i < p.length ? p[i] : 0); return r; }
function weekdayRange() { var a = [].slice.call(arguments), n = __now(a); return __in(n.wd, __days.indexOf(a[0]), __days.indexOf(a[a.length - 1])); }
function dateRange() { var a = [].slice.call(arguments), n = __now(a), h = a.length == 1 ? 1 : a.length / 2, lo = __date(a.slice(0, h), n); return __in(lo[1], lo[0], __date(a.slice(a.length - h), n)[0]); }
function timeRange() { var a = [].slice.call(arguments), n = __now(a), h = a.length == 1 ? 1 : a.length / 2; return __in(__secs(n.t.slice(0, h)), __secs(a.slice(0, h)), __secs(a.slice(a.length - h))); }
";

        private static string DnsResolve(string host)
        {
            // Only IPv4 is returned because the PAC helpers parse dotted quads. A failed lookup or
            // no IPv4 address gives null, which isResolvable relies on.
            try { return Array.Find(Dns.GetHostAddresses(host), a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)?.ToString(); }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Downloads the PAC script and evaluates its FindProxyForURL(url, host): the first entry of the answer gives the proxy
        /// address ("PROXY host:port" gives "http://host:port"); DIRECT, no script or a failing script give an empty string.
        /// </summary>
        public static string GetProxyForUrlUsingPac(string url, string pacUrl)
        {
            try
            {
                // On a worker thread: the main thread's context would wait for itself.
                string script = Task.Run(() => DoGetRequestAsync(new URLData(pacUrl, RequestType.GET), LogType.Proxy)).GetAwaiter().GetResult();
                // An empty answer means the fetch failed or the script is empty; either way there
                // is no proxy.
                if (string.IsNullOrEmpty(script)) return string.Empty;
                // The 5 s limit stops a looping script; the exception it raises lands in the catch
                // below.
                var engine = new Engine(options => options.TimeoutInterval(TimeSpan.FromSeconds(5)));
                engine.SetValue("dnsResolve", new Func<string, string>(DnsResolve));
                // Falls back to loopback when the machine's name has no IPv4 address.
                engine.SetValue("myIpAddress", new Func<string>(() => DnsResolve(Dns.GetHostName()) ?? "127.0.0.1"));
                engine.SetValue("alert", new Action<string>(message => LogMessage("PAC: " + message, LogType.Proxy)));
                // The helpers run before the script so it can call them. new Uri throws for a
                // relative url, which is caught below.
                string answer = engine.Execute(__PAC_HELPERS).Execute(script).Invoke("FindProxyForURL", url, new Uri(url).Host).ToString();
                LogMessage($"PAC {pacUrl} for {url}: {answer}", LogType.Proxy);
                string[] first = answer.Split(';')[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // Exactly two words are needed, so "DIRECT" or an unknown keyword gives an empty
                // string.
                string scheme = first.Length != 2 ? null : first[0].ToUpperInvariant() switch { "PROXY" or "HTTP" => "http", "HTTPS" => "https", "SOCKS" or "SOCKS5" => "socks5", "SOCKS4" => "socks4", _ => null };
                return scheme == null ? string.Empty : $"{scheme}://{first[1]}";
            }
            catch (Exception e)
            {
                LogMessage($"PAC {pacUrl} for {url} failed: {e.Message}", LogType.Proxy);
                return string.Empty;
            }
        }

        /// <summary>
        /// Asks for the headers of the URL and sets isReachable to whether it answered with a success status; never throws.
        /// </summary>
        public static async Task CheckForInternetConnectionTaskAsync(URLData data, bool log = true)
        {
            // Stays false on any exception, including a cancel.
            bool reachable = false;
            var source = GetNewCancellationTokenSource();
            try
            {
                using (HttpClient client = CreateClient(TimeSpan.FromSeconds(10)))
                using (var request = new HttpRequestMessage(HttpMethod.Head, data.remoteURL))
                using (HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, source.Token))
                {
                    data.statistic.statusCode = response.StatusCode;
                    reachable = response.IsSuccessStatusCode;
                }
            }
            catch (Exception e)
            {
                RecordError(data, e);
            }
            finally
            {
                // Checks are not finalized, so they never reach the kept statistics.
                ReleaseCancellationToken(source);
            }
            if (log) LogMessage($"Check {data.remoteURL}: {(reachable ? "reachable" : "unreachable")}", LogType.Request);
            // Runs after every path, so WaitForValidation always ends.
            data.Validate(reachable);
        }

        /// <summary>
        /// Downloads the URL into destination (through a ".part" file, so a failed download leaves no file) and then
        /// calls onCompleted with the HTTP status, whatever it is; 0 when no answer came.
        /// </summary>
        public static async Task GetFileTask(URLData data, string destination, ResponseEvent onCompleted = null, ProgressEvent onProgress = null)
        {
            // Stays 0 when the request fails before any response.
            HttpStatusCode status = 0;
            PrepareRequest(data);
            var source = GetNewCancellationTokenSource();
            string part = destination + ".part";
            try
            {
                // A download has no time limit; only CancelAsync ends a stalled one.
                using (HttpClient client = CreateClient(Timeout.InfiniteTimeSpan))
                using (HttpResponseMessage response = await client.GetAsync(data.remoteURL, HttpCompletionOption.ResponseHeadersRead, source.Token))
                {
                    status = response.StatusCode;
                    data.statistic.statusCode = status;
                    // On an error status nothing is written and destination is left untouched.
                    if (response.IsSuccessStatusCode)
                    {
                        // Without Content-Length the total is -1 and the progress value stays 0.
                        long total = response.Content.Headers.ContentLength ?? -1;
                        long received = 0;
                        // GetFullPath keeps a bare file name from giving an empty folder name,
                        // which CreateDirectory rejects.
                        string folder = Path.GetDirectoryName(Path.GetFullPath(destination));
                        Directory.CreateDirectory(folder);
                        using (Stream input = await response.Content.ReadAsStreamAsync())
                        using (FileStream output = File.Create(part))
                        {
                            var buffer = new byte[81920];
                            int read;
                            // The token goes to each read and write too, since the client never
                            // times out.
                            while ((read = await input.ReadAsync(buffer, 0, buffer.Length, source.Token)) > 0)
                            {
                                await output.WriteAsync(buffer, 0, read, source.Token);
                                received += read;
                                // With a known total the value is a fraction: 40960 of 81920 bytes
                                // gives 0.5.
                                onProgress?.Invoke(data.url, total > 0 ? (float)received / total : 0f, received, total);
                            }
                        }
                        // The move runs only after both streams are closed, so destination only
                        // ever holds a complete file; an existing one is overwritten.
                        File.Move(part, destination, true);
                        data.statistic.fileSize = received;
                    }
                }
            }
            catch (Exception e)
            {
                RecordError(data, e);
                // The partial file is removed; a failure to delete it is ignored.
                try { if (File.Exists(part)) File.Delete(part); } catch (Exception) { }
            }
            finally
            {
                ReleaseCancellationToken(source);
                FinalizeOperation(data);
            }
            // Called after the statistic is kept, also on failure.
            onCompleted?.Invoke(status);
        }

        /// <summary>A size in bytes as text in the largest unit that keeps it at 1 or more: 1536 gives "1.5 KB".</summary>
        public static string GetFileSize(long bytes)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double size = bytes;
            int unit = 0;
            // Stops at TB: 2^50 bytes gives "1024 TB".
            while (size >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            // Invariant culture keeps '.' as the decimal point, with at most two decimals: 1500
            // gives "1.46 KB".
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.##} {1}", size, units[unit]);
        }

        /// <summary>Pings the address and calls onSuccess or onFailure; a bad address counts as a failure.</summary>
        public static async void PingRemote(string address, Action onSuccess, Action onFailure)
        {
            // In an async void method nothing may escape, so every ping error becomes a failure.
            bool success = false;
            try
            {
                using (var ping = new Ping())
                    success = (await ping.SendPingAsync(address, 2000)).Status == IPStatus.Success;
            }
            catch (Exception) { }
            if (success) onSuccess?.Invoke();
            else onFailure?.Invoke();
        }
    }
}
