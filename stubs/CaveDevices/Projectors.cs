// Stand-in for the CAVE's projectors on 127.0.0.1: a legacy telnet projector, and a PJLink class 1 projector that also answers telnet when the client speaks first.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace CaveDevices
{
	public class TelnetProjector : IDisposable
	{
		readonly TcpListener _listener;
		public int port { get; }
		public int power;
		public int resyncCount;

		public TelnetProjector(int port = 0)
		{
			_listener = new TcpListener(IPAddress.Loopback, port);
			_listener.Start();
			this.port = ((IPEndPoint)_listener.LocalEndpoint).Port;
			Task.Run(Serve);
		}

		public string address => "127.0.0.1:" + port;

		async Task Serve()
		{
			while (true)
			{
				TcpClient client;
				try { client = await _listener.AcceptTcpClientAsync(); } catch { return; }
				_ = Task.Run(() => Talk(client));
			}
		}

		void Talk(TcpClient client)
		{
			using (client)
			{
				try
				{
					Stream s = client.GetStream();
					// A telnet client speaks first; a PJLink client waits for the greeting.
					bool legacy = !(this is PJLinkProjector) || client.Client.Poll(300000, SelectMode.SelectRead);
					if (!legacy) Write(s, Greeting());
					var line = new StringBuilder();
					int b;
					while ((b = s.ReadByte()) >= 0)
					{
						if (b != '\r' && b != '\n') { line.Append((char)b); continue; }
						if (line.Length == 0) continue;
						string answer;
						lock (this) answer = legacy ? Legacy(line.ToString()) : Answer(line.ToString());
						Write(s, answer);
						line.Clear();
					}
				}
				catch (IOException) { }
			}
		}

		static void Write(Stream s, string line) { byte[] bytes = Encoding.ASCII.GetBytes(line + "\r"); s.Write(bytes, 0, bytes.Length); }

		protected virtual string Greeting() => null;
		protected virtual string Answer(string request) => null;

		string Legacy(string request)
		{
			switch (request)
			{
				case "RESYNC": resyncCount++; return "OK";
				case "POWER ?": return "POWER " + power;
				default: return "ERR";
			}
		}

		public void Dispose() => _listener.Stop();
	}

	public class PJLinkProjector : TelnetProjector
	{
		public bool askPassword;
		public string name = "Projector", manufacturer = "Stand-in", product = "PJLink projector";
		public string input = "31", lamps = "1200 1", errors = "000000";

		public PJLinkProjector(int port = 0) : base(port) { }

		protected override string Greeting() => askPassword ? "PJLINK 1 4a6b5c3d" : "PJLINK 0";

		protected override string Answer(string request)
		{
			if (askPassword) return "PJLINK ERRA";
			string code = request.Length >= 6 ? request.Substring(2, 4).ToUpperInvariant() : "", param = request.Length > 7 ? request.Substring(7) : "";
			string value;
			switch (code + " " + param)
			{
				case "POWR 0": power = 0; value = "OK"; break;
				case "POWR 1": power = 1; value = "OK"; break;
				case "POWR ?": value = power.ToString(); break;
				case "INPT ?": value = input; break;
				case "LAMP ?": value = lamps; break;
				case "ERST ?": value = errors; break;
				case "NAME ?": value = name; break;
				case "INF1 ?": value = manufacturer; break;
				case "INF2 ?": value = product; break;
				default: value = code == "POWR" ? "ERR2" : "ERR1"; break;
			}
			return "%1" + code + "=" + value;
		}
	}

	static class Program
	{
		// dotnet run --project stubs/CaveDevices -- 14352 14353 --telnet 14323 : a PJLink projector per port, a telnet-only one after --telnet.
		static void Main(string[] args)
		{
			for (int i = 0; i < args.Length; i++)
			{
				TelnetProjector p = args[i] == "--telnet" ? new TelnetProjector(int.Parse(args[++i])) : new PJLinkProjector(int.Parse(args[i]));
				Console.WriteLine(p.GetType().Name + " on " + p.address);
			}
			System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
		}
	}
}
