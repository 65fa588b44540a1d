// Stand-in for the vendor's Odoo server on 127.0.0.1: answers the JSON-RPC calls of OdooRequests/OdooLogin/OdooTicket for one user it is started with.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace OdooServer
{
	public class OdooStandIn : IDisposable
	{
		readonly HttpListener _listener = new HttpListener();
		readonly string _login, _password, _name, _manifestFile;
		readonly HashSet<string> _sessions = new HashSet<string>();
		public readonly List<JsonElement> tickets = new List<JsonElement>();
		public readonly List<string> temporaryPasswordRequests = new List<string>();
		public string url { get; }

		public OdooStandIn(int port, string login, string password, string name = "Utilisateur ZALRAZO", string manifestFile = null)
		{
			(_login, _password, _name) = (login, password, name);
			_manifestFile = manifestFile ?? Path.Combine(AppContext.BaseDirectory, "manifest.json");
			url = $"http://127.0.0.1:{port}";
			_listener.Prefixes.Add(url + "/");
			_listener.Start();
			Task.Run(Serve);
		}

		public int sessionCount { get { lock (_sessions) return _sessions.Count; } }

		async Task Serve()
		{
			while (_listener.IsListening)
			{
				HttpListenerContext ctx;
				try { ctx = await _listener.GetContextAsync(); } catch { return; }
				try { Answer(ctx); }
				catch (Exception e) { Console.Error.WriteLine(e); ctx.Response.StatusCode = 500; }
				finally { ctx.Response.Close(); }
			}
		}

		void Answer(HttpListenerContext ctx)
		{
			string path = ctx.Request.Url.AbsolutePath, body;
			using (StreamReader reader = new StreamReader(ctx.Request.InputStream)) body = reader.ReadToEnd();
			JsonElement p = default;
			if (body.Length > 0 && JsonDocument.Parse(body).RootElement.TryGetProperty("params", out JsonElement found)) p = found.Clone();
			string session = ctx.Request.Cookies["session_id"]?.Value;
			object result = null, error = null;
			string answer = null;
			if (LicenseStandIn.Handles(path)) answer = LicenseStandIn.Answer(path);
			else switch (path)
			{
				case "/":
					return;
				case "/web/session/authenticate":
					if (Get(p, "login") == _login && Get(p, "password") == _password)
					{
						session = Guid.NewGuid().ToString("N");
						lock (_sessions) _sessions.Add(session);
						ctx.Response.AppendCookie(new Cookie("session_id", session, "/"));
						result = UserInfo(session);
					}
					else error = Error(200, "Odoo Server Error", "odoo.exceptions.AccessDenied", "Access Denied");
					break;
				case "/web/session/get_session_info":
					bool logged;
					lock (_sessions) logged = session != null && _sessions.Contains(session);
					if (logged) result = UserInfo(session);
					else error = Error(100, "Odoo Session Expired", "odoo.http.SessionExpiredException", "Session expired");
					break;
				case "/web/session/destroy":
					lock (_sessions) _sessions.Remove(session ?? string.Empty);
					result = true;
					break;
				case "/api/auth_unique_link/v1/SendLink":
					lock (temporaryPasswordRequests) temporaryPasswordRequests.Add(Get(p, "email"));
					result = $"Un mot de passe temporaire a été envoyé à {Get(p, "email")}";
					break;
				case "/api/helpdesk/v1/Ticket/New":
					int number;
					lock (tickets) { tickets.Add(p); number = tickets.Count; }
					Console.WriteLine($"Odoo stand-in: ticket HD{number:D5} stored: {Get(p, "subject")} ({Get(p, "project")})");
					result = new Dictionary<string, object> { ["ticket"] = $"HD{number:D5}" };
					break;
				case "/api/launcher/v1/Manifest":
				case "/api/launcher/v1/Manifest/Images":
					answer = File.ReadAllText(_manifestFile);
					break;
				default:
					ctx.Response.StatusCode = 404;
					return;
			}
			// The reply id is always null, unlike Odoo, whose JSON-RPC replies echo the id of the
			// request.
			answer ??= JsonSerializer.Serialize(error != null
				? new Dictionary<string, object> { ["jsonrpc"] = "2.0", ["id"] = null, ["error"] = error }
				: new Dictionary<string, object> { ["jsonrpc"] = "2.0", ["id"] = null, ["result"] = result });
			byte[] bytes = Encoding.UTF8.GetBytes(answer);
			ctx.Response.ContentType = "application/json";
			ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
		}

		static string Get(JsonElement p, string key) =>
			p.ValueKind == JsonValueKind.Object && p.TryGetProperty(key, out JsonElement v) ? v.ToString() : null;

		/// <summary>
		/// The uid is always 2, unlike Odoo, which returns the id of the user who logged in.
		/// </summary>
		object UserInfo(string session) => new Dictionary<string, object>
		{
			["uid"] = 2, ["name"] = _name, ["userName"] = _login, ["partner_display_name"] = _name, ["partner_id"] = "3", ["session_id"] = session
		};

		static object Error(int code, string message, string name, string detail) => new Dictionary<string, object>
		{
			["code"] = code, ["message"] = message, ["data"] = new Dictionary<string, object> { ["name"] = name, ["message"] = detail }
		};

		public void Dispose() => _listener.Close();

		/// <summary>
		/// dotnet run --project stubs/OdooServer -- [--port 8069] [--user LOGIN] [--password PASSWORD] [--name NAME] [--manifest FILE]
		/// </summary>
		static async Task Main(string[] args)
		{
			var options = new Dictionary<string, string> { ["--port"] = "8069", ["--user"] = "demo@zalrazo.example", ["--password"] = "demo-password", ["--name"] = "Utilisateur ZALRAZO", ["--manifest"] = null };
			for (int i = 0; i + 1 < args.Length; i += 2) options[args[i]] = args[i + 1];
			using OdooStandIn server = new OdooStandIn(int.Parse(options["--port"]), options["--user"], options["--password"], options["--name"], options["--manifest"]);
			Console.WriteLine($"Odoo stand-in on {server.url} for user {options["--user"]}; licence requests are refused");
			await Task.Delay(-1);
		}
	}
}
