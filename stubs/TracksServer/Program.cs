// Stand-in for the game's own track server (tracks-server.example): serves track lists and files from a folder, reached as an HTTP proxy.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

static class Program
{
	const int MaxHeader = 64 * 1024;
	static string root;

	static async Task<int> Main(string[] args)
	{
		if (args.Length < 2 || !int.TryParse(args[0], out int port))
		{
			Console.Error.WriteLine("usage: TracksServer PORT FOLDER");
			return 2;
		}
		root = args[1];
		var listener = new TcpListener(IPAddress.Loopback, port);
		listener.Start();
		Console.WriteLine($"TracksServer listening on 127.0.0.1:{port} serving {root}");
		while (true)
		{
			TcpClient client = await listener.AcceptTcpClientAsync();
			_ = Task.Run(() => Handle(client));
		}
	}

	static async Task Handle(TcpClient client)
	{
		using (client)
		using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
		{
			try
			{
				NetworkStream stream = client.GetStream();
				string head = await ReadHeader(stream, cts.Token);
				if (head == null)
					return;
				string[] parts = head.Split("\r\n")[0].Split(' ');
				if (parts.Length < 2)
				{
					await Send(stream, "?", "?", 400, "Bad Request", Array.Empty<byte>(), cts.Token);
					return;
				}
				string method = parts[0], target = parts[1];
				if (method == "CONNECT")
				{
					await Send(stream, method, target, 405, "Method Not Allowed", Array.Empty<byte>(), cts.Token);
					return;
				}
				(int status, byte[] body) = Answer(target);
				await Send(stream, method, target, status, status == 200 ? "OK" : "Not Found", body, cts.Token);
			}
			catch (Exception e) when (e is IOException || e is SocketException || e is OperationCanceledException)
			{
			}
		}
	}

	static async Task<string> ReadHeader(NetworkStream stream, CancellationToken token)
	{
		var buffer = new byte[MaxHeader];
		int length = 0;
		while (length < MaxHeader)
		{
			int read = await stream.ReadAsync(buffer.AsMemory(length), token);
			if (read == 0)
				return null;
			length += read;
			string text = Encoding.Latin1.GetString(buffer, 0, length);
			int end = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
			if (end >= 0)
				return text.Substring(0, end);
		}
		return null;
	}

	static (int, byte[]) Answer(string target)
	{
		string path = target;
		int scheme = path.IndexOf("://", StringComparison.Ordinal);
		if (scheme >= 0)
		{
			int slash = path.IndexOf('/', scheme + 3);
			path = slash >= 0 ? path.Substring(slash) : "/";
		}
		string query = "";
		int mark = path.IndexOf('?');
		if (mark >= 0)
		{
			query = path.Substring(mark + 1);
			path = path.Substring(0, mark);
		}
		if (path == "/get_list.php")
		{
			string filter = query.Split('&').Where(p => p.StartsWith("filter=", StringComparison.Ordinal))
				.Select(p => Uri.UnescapeDataString(p.Substring(7))).FirstOrDefault();
			if (filter == null || filter.Length == 0 || !filter.All(char.IsAsciiDigit))
				return (200, Array.Empty<byte>());
			string dir = Path.Combine(root, filter);
			if (!Directory.Exists(dir))
				return (200, Array.Empty<byte>());
			string[] names = Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
			return (200, Encoding.UTF8.GetBytes(string.Join(",", names)));
		}
		if (path.StartsWith("/files/", StringComparison.Ordinal))
		{
			string name = Uri.UnescapeDataString(path.Substring(7));
			if (name.Length == 0 || name.Contains('/') || name.Contains('\\') || name.Contains("..") || !Directory.Exists(root))
				return (404, Array.Empty<byte>());
			foreach (string dir in Directory.GetDirectories(root).OrderBy(d => d, StringComparer.Ordinal))
			{
				string file = Path.Combine(dir, name);
				if (File.Exists(file))
					return (200, File.ReadAllBytes(file));
			}
			return (404, Array.Empty<byte>());
		}
		return (200, Array.Empty<byte>());
	}

	static async Task Send(NetworkStream stream, string method, string target, int status, string reason, byte[] body, CancellationToken token)
	{
		string head = $"HTTP/1.1 {status} {reason}\r\nContent-Type: application/octet-stream\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n";
		await stream.WriteAsync(Encoding.ASCII.GetBytes(head), token);
		await stream.WriteAsync(body, token);
		await stream.FlushAsync(token);
		Console.WriteLine($"{method} {target} {status}");
	}
}
