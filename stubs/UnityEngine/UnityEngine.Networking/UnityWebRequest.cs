// Stand-in for Unity's UnityWebRequest: the request really runs on a background task (HttpClient for http/https, the file system for file:// and plain paths); it completes on the main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking {
	public class UnityWebRequest : IDisposable {
		public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
		public const string kHttpVerbGET = "GET";
		static readonly HttpClient s_Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
		readonly Dictionary<string, string> _headers = new Dictionary<string, string>();
		readonly CancellationTokenSource _cts = new CancellationTokenSource();
		volatile bool _done;

		public string url { get; set; }
		public string method { get; set; }
		public DownloadHandler downloadHandler { get; set; }
		public int timeout { get; set; }
		public Result result { get; private set; } = Result.InProgress;
		public string error { get; private set; }
		public long responseCode { get; private set; }
		public bool isDone => _done;

		public UnityWebRequest(string url, string method, DownloadHandler downloadHandler = null) { this.url = url; this.method = method; this.downloadHandler = downloadHandler; }
		public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer());
		/// <summary>
		/// Any header name is accepted here; Unity throws on a null or empty name.
		/// </summary>
		public void SetRequestHeader(string name, string value) => _headers[name] = value;

		public UnityWebRequestAsyncOperation SendWebRequest() {
			var op = new UnityWebRequestAsyncOperation(this);
			SynchronizationContext main = SynchronizationContext.Current;
			Task.Run(async () => {
				try {
					byte[] body;
					Uri uri = Uri.TryCreate(url, UriKind.Absolute, out Uri u) ? u : null;
					if (uri == null || uri.IsFile) body = File.ReadAllBytes(uri != null ? uri.LocalPath : url);
					else {
						if (timeout > 0) _cts.CancelAfter(TimeSpan.FromSeconds(timeout));
						using var msg = new HttpRequestMessage(new HttpMethod(method), uri);
						foreach (var h in _headers) msg.Headers.TryAddWithoutValidation(h.Key, h.Value);
						using HttpResponseMessage resp = await s_Client.SendAsync(msg, _cts.Token);
						responseCode = (long)resp.StatusCode;
						body = await resp.Content.ReadAsByteArrayAsync();
						if (!resp.IsSuccessStatusCode) { error = "HTTP/1.1 " + responseCode + " " + resp.ReasonPhrase; result = Result.ProtocolError; }
					}
					downloadHandler?.Receive(body, url);
					if (result == Result.InProgress) result = Result.Success;
				} catch (Exception ex) {
					error = ex is OperationCanceledException ? (timeout > 0 ? "Request timeout" : "Request aborted") : ex.Message;
					result = Result.ConnectionError;
				}
				SendOrPostCallback finish = _ => { _done = true; op.Complete(); };
				if (main != null) main.Post(finish, null); else finish(null);
			});
			return op;
		}

		public void Abort() => _cts.Cancel();
		public void Dispose() { _cts.Cancel(); downloadHandler?.Dispose(); }
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation {
		public UnityWebRequest webRequest { get; }
		internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
	}

	public static class UnityWebRequestMultimedia {
		public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAudioClip(uri, audioType));
	}
}
