// Stand-in for the launcher's content server: serves a folder over HTTP on 127.0.0.1; "X.zip" is zipped from folder "X" when no such file exists.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

public static class ContentServer
{
	static int Main(string[] args)
	{
		int port = 8780;
		string root = Path.Combine(AppContext.BaseDirectory, "www");
		for (int i = 0; i + 1 < args.Length; i++)
		{
			if (args[i] == "--port") port = int.Parse(args[++i]);
			else if (args[i] == "--root") root = args[++i];
		}
		Start(port, root);
		Console.WriteLine($"Content server on http://127.0.0.1:{port}/ serving {Path.GetFullPath(root)}");
		Thread.Sleep(Timeout.Infinite);
		return 0;
	}

	/// <summary>Serves root on 127.0.0.1:port on a background thread until the listener is stopped.</summary>
	public static HttpListener Start(int port, string root = null)
	{
		root = root ?? Path.Combine(AppContext.BaseDirectory, "www");
		var listener = new HttpListener();
		listener.Prefixes.Add($"http://127.0.0.1:{port}/");
		listener.Start();
		new Thread(() =>
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = listener.GetContext(); } catch (Exception) { return; }
				try { Serve(context, root); }
				catch (Exception e) { Console.WriteLine(e.Message); }
				finally { context.Response.Close(); }
			}
		}) { IsBackground = true }.Start();
		return listener;
	}

	static void Serve(HttpListenerContext context, string root)
	{
		string relative = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
		string path = Path.GetFullPath(Path.Combine(root, relative));
		byte[] body = null;
		if (!path.StartsWith(Path.GetFullPath(root))) body = null;
		else if (relative.Length == 0) body = new byte[0];
		else if (File.Exists(path)) body = path.EndsWith(".json") ? Expand(File.ReadAllText(path), context.Request.Url) : File.ReadAllBytes(path);
		else if (path.EndsWith(".zip") && Directory.Exists(path.Substring(0, path.Length - 4))) body = Zip(path.Substring(0, path.Length - 4));
		Console.WriteLine($"{context.Request.HttpMethod} /{relative} -> {(body == null ? 404 : 200)}");
		context.Response.StatusCode = body == null ? 404 : 200;
		if (body == null) return;
		context.Response.ContentLength64 = body.Length;
		if (context.Request.HttpMethod != "HEAD") context.Response.OutputStream.Write(body, 0, body.Length);
	}

	// "{server}" is this server's address; "{server64:/path}" the base64 of the address of /path (news data stores its URLs so).
	static byte[] Expand(string json, Uri url)
	{
		string server = $"{url.Scheme}://{url.Authority}";
		json = Regex.Replace(json, @"\{server64:([^}]*)\}", m => Convert.ToBase64String(Encoding.UTF8.GetBytes(server + m.Groups[1].Value)));
		return Encoding.UTF8.GetBytes(json.Replace("{server}", server));
	}

	static byte[] Zip(string folder)
	{
		using var memory = new MemoryStream();
		using (var zip = new ZipArchive(memory, ZipArchiveMode.Create, true))
			foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
			{
				ZipArchiveEntry entry = zip.CreateEntryFromFile(file, Path.GetRelativePath(folder, file).Replace('\\', '/'));
				if (!OperatingSystem.IsWindows()) entry.ExternalAttributes = (int)File.GetUnixFileMode(file) << 16;
			}
		return memory.ToArray();
	}
}
