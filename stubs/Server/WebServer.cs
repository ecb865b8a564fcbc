// Replacement of the IXNOTOR web service: HTTP plumbing, form/multipart parsing, in-memory store, blank PNG tiles.
using System.Globalization;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using Rec = System.Collections.Generic.Dictionary<string, object>;

namespace IxnoServer;

/// <summary>
/// Runs a loopback HTTP server that keeps its records in memory, grouped by kind and loaded from a
/// JSON seed file, if one exists, before listening starts. Each request is parsed into a Ctx from
/// its query string and from either a url-encoded or a multipart body. Then, under the Sync lock,
/// its PHPSESSID cookie or parameter is matched to a user, and the path is routed:
/// /interface/NAME.php goes to the action stored under NAME/_action, other paths go to stored
/// uploads, and any other .png, .wav or .mp3 path gets a generated blank grey PNG or a silent WAV.
/// Record replies are serialized to JSON after keys starting with an underscore are dropped and
/// every {base} placeholder is replaced by the request's own host. Any other result gives a 404,
/// and an exception gives an ERROR_server JSON error.
/// </summary>
public class Ctx
{
	public Dictionary<string, string> P = new();
	public byte[] Upload;
	public string UploadName = "", Sid = "", Base = "";
	public Rec Me;
	public bool NewSession;
	public string MeId => Me == null ? "" : WebServer.S(Me, "userdoi");
	public string Get(string k) => P.TryGetValue(k, out var v) ? v : "";
	public bool Has(string k) => P.ContainsKey(k);
	public double D(string k) => double.TryParse(Get(k).Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;
	public int I(string k) => (int)D(k);
	public string F(string k) => Get(k) == "1" ? "1" : "0";
}

public partial class WebServer
{
	HttpListener listener;
	readonly Dictionary<string, List<Rec>> db = new();
	readonly Dictionary<string, byte[]> files = new();
	readonly Dictionary<string, string> sessions = new();
	readonly Dictionary<string, Func<Ctx, object>> A = new();
	public readonly object Sync = new();
	public int Port { get; private set; }
	public string BaseUrl => "http://127.0.0.1:" + Port;
	public static readonly byte[] BlankPng = Png(256, 256, 238);
	/// <summary>One second of 8 kHz 16-bit mono silence: the seed's sounds.</summary>
	public static readonly byte[] SilentWav = Encoding.ASCII.GetBytes("RIFF").Concat(BitConverter.GetBytes(36 + 16000)).Concat(Encoding.ASCII.GetBytes("WAVEfmt "))
		.Concat(new byte[] { 16, 0, 0, 0, 1, 0, 1, 0, 0x40, 0x1f, 0, 0, 0x80, 0x3e, 0, 0, 2, 0, 16, 0 }).Concat(Encoding.ASCII.GetBytes("data")).Concat(BitConverter.GetBytes(16000)).Concat(new byte[16000]).ToArray();

	/// <summary>Starts on 127.0.0.1:port (0 = a free port). seedFile null = seed.json beside the assembly.</summary>
	public void Start(int port, string seedFile = null)
	{
		if (port == 0) { var t = new TcpListener(IPAddress.Loopback, 0); t.Start(); port = ((IPEndPoint)t.LocalEndpoint).Port; t.Stop(); }
		Port = port;
		seedFile ??= Path.Combine(AppContext.BaseDirectory, "seed.json");
		if (File.Exists(seedFile)) Load(File.ReadAllText(seedFile));
		InitActions();
		listener = new HttpListener();
		listener.Prefixes.Add($"http://127.0.0.1:{port}/");
		listener.Start();
		Task.Run(Loop);
	}

	public void Stop() { try { listener?.Stop(); listener?.Close(); } catch { } }

	/// <summary>The live records of one kind (users, geosounds, channels, ...); lock Sync while a request may run.</summary>
	public List<Rec> Records(string kind) { lock (Sync) return L(kind); }
	public byte[] GetFile(string path) { lock (Sync) return files.TryGetValue(path, out var b) ? b : null; }

	async Task Loop()
	{
		while (listener.IsListening)
		{
			HttpListenerContext c;
			try { c = await listener.GetContextAsync(); } catch { break; }
			_ = Task.Run(() => Serve(c));
		}
	}

	void Serve(HttpListenerContext c)
	{
		var q = c.Request; var rs = c.Response;
		// A connection kept alive from before Stop is dropped, as a stopped server's would be.
		if (!listener.IsListening) { rs.Abort(); return; }
		string path = q.Url.AbsolutePath, type = "application/json; charset=utf-8";
		byte[] body;
		try
		{
			var x = new Ctx { Base = "http://" + q.Url.Authority };
			int qi = q.RawUrl.IndexOf('?');
			if (qi >= 0) Parse(q.RawUrl[(qi + 1)..], x.P);
			byte[] raw; using (var ms = new MemoryStream()) { q.InputStream.CopyTo(ms); raw = ms.ToArray(); }
			string ct = q.ContentType ?? "";
			if (ct.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase)) Multipart(raw, ct, x);
			else if (raw.Length > 0) Parse(Encoding.UTF8.GetString(raw), x.P);
			object r;
			lock (Sync)
			{
				x.Sid = q.Cookies["PHPSESSID"]?.Value ?? x.Get("PHPSESSID");
				x.Me = x.Sid != "" && sessions.TryGetValue(x.Sid, out var u) ? Find("users", "userdoi", u) : null;
				try { r = Route(path, x); } catch (Exception e) { Console.Error.WriteLine(e); r = Err("ERROR_server"); }
				if (r is Rec) r = JsonSerializer.Serialize(Out(r, x.Base), Json);
			}
			if (x.NewSession) rs.Headers.Add("Set-Cookie", "PHPSESSID=" + x.Sid + "; path=/");
			if (r is string s) body = Encoding.UTF8.GetBytes(s);
			else if (r is byte[] b) { body = b; type = Mime(path.EndsWith(".php") ? ".png" : Path.GetExtension(path)); }
			else { rs.StatusCode = 404; body = Encoding.UTF8.GetBytes("not found"); type = "text/plain"; }
		}
		catch (Exception e) { Console.Error.WriteLine(e); body = Encoding.UTF8.GetBytes("{\"error\":\"ERROR_server\"}"); }
		try { rs.ContentType = type; rs.ContentLength64 = body.Length; rs.OutputStream.Write(body); rs.Close(); } catch { }
	}

	object Route(string path, Ctx x)
	{
		if (path.StartsWith("/interface/") && path.EndsWith(".php"))
			return A.TryGetValue(path[11..^4] + "/" + x.Get("_action"), out var f) ? f(x) : Err("nok");
		if (files.TryGetValue(path, out var b)) return b;
		return path.EndsWith(".png") ? BlankPng : path.EndsWith(".wav") || path.EndsWith(".mp3") ? SilentWav : null;
	}

	static readonly JsonSerializerOptions Json = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
	static string Mime(string ext) => ext.ToLowerInvariant() switch
	{ ".png" => "image/png", ".jpg" or ".jpeg" => "image/jpeg", ".mp3" => "audio/mpeg", ".wav" => "audio/wav", ".ogg" => "audio/ogg", _ => "application/octet-stream" };

	// ---- store ----
	List<Rec> L(string k) { if (!db.TryGetValue(k, out var l)) db[k] = l = new(); return l; }
	Rec Find(string k, string f, string v) => string.IsNullOrEmpty(v) ? null : L(k).FirstOrDefault(r => S(r, f) == v);
	public static string S(Rec r, string f) => r != null && r.TryGetValue(f, out var v) && v != null ? Convert.ToString(v, CultureInfo.InvariantCulture) : "";
	static double N(Rec r, string f) => double.TryParse(S(r, f), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;
	static string Id(string p) => p + "-" + Guid.NewGuid().ToString("N")[..10];
	static string Now => DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
	static Rec Err(string e) => new() { ["error"] = e };
	static Rec Ok(params (string k, object v)[] kv) { var d = new Rec { ["error"] = "ok" }; foreach (var (k, v) in kv) d[k] = v; return d; }

	/// <summary>Stores an upload under /files/ and returns its URL as "{base}/files/..." (the base is filled per reply).</summary>
	string Save(string id, byte[] data, string name, string defExt)
	{
		string ext = Path.GetExtension(name.Replace('\\', '/')).ToLowerInvariant();
		string p = "/files/" + id + "-" + Guid.NewGuid().ToString("N")[..6] + (ext == "" ? defExt : ext);
		files[p] = data;
		if (defExt == ".mp3" && ext != ".mp3") files[Path.ChangeExtension(p, ".mp3")] = data;
		return "{base}" + p;
	}
	byte[] Img(string url) => files.TryGetValue(url.Replace("{base}", ""), out var b) ? b : BlankPng;

	void Load(string json)
	{
		using var doc = JsonDocument.Parse(json);
		foreach (var p in doc.RootElement.EnumerateObject())
			L(p.Name).AddRange(p.Value.EnumerateArray().Select(e => (Rec)J(e)));
	}
	static object J(JsonElement e) => e.ValueKind switch
	{
		JsonValueKind.Object => e.EnumerateObject().ToDictionary(p => p.Name, p => J(p.Value)),
		JsonValueKind.Array => e.EnumerateArray().Select(J).ToList(),
		JsonValueKind.String => e.GetString(),
		JsonValueKind.Number => e.TryGetInt64(out var l) ? l : e.GetDouble(),
		JsonValueKind.True => "1",
		JsonValueKind.False => "0",
		_ => ""
	};
	static object Out(object v, string b) => v switch
	{
		Rec d => d.Where(k => !k.Key.StartsWith('_')).ToDictionary(k => k.Key, k => Out(k.Value, b)),
		string s => s.Replace("{base}", b),
		System.Collections.IEnumerable l => l.Cast<object>().Select(e => Out(e, b)).ToList(),
		_ => v
	};

	// ---- request parsing ----
	static void Parse(string s, Dictionary<string, string> p)
	{
		foreach (var kv in s.Split('&', StringSplitOptions.RemoveEmptyEntries))
		{
			int i = kv.IndexOf('=');
			p[Dec(i < 0 ? kv : kv[..i])] = i < 0 ? "" : Dec(kv[(i + 1)..]);
		}
	}
	static string Dec(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));

	static void Multipart(byte[] raw, string ct, Ctx x)
	{
		var m = Regex.Match(ct, "boundary=\"?([^\";]+)\"?");
		if (!m.Success) return;
		byte[] b = Encoding.ASCII.GetBytes("--" + m.Groups[1].Value), sep = "\r\n\r\n"u8.ToArray();
		int pos = IndexOf(raw, b, 0);
		while (pos >= 0)
		{
			int start = pos + b.Length + 2, next = IndexOf(raw, b, start), he = IndexOf(raw, sep, start);
			if (next < 0 || he < 0 || he > next) break;
			string head = Encoding.UTF8.GetString(raw, start, he - start);
			byte[] data = raw[(he + 4)..Math.Max(he + 4, next - 2)];
			string name = Attr(head, "name"), file = Attr(head, "filename");
			if (file != null || head.Contains("octet-stream", StringComparison.OrdinalIgnoreCase)) { x.Upload = data; x.UploadName = file ?? ""; }
			else if (name != null) x.P[name] = Encoding.UTF8.GetString(data);
			pos = next;
		}
	}
	static int IndexOf(byte[] h, byte[] n, int s) { if (s > h.Length) return -1; int i = h.AsSpan(s).IndexOf(n); return i < 0 ? -1 : i + s; }
	static string Attr(string head, string a)
	{
		var m = Regex.Match(head, "[; ]" + a + "=(?:\"([^\"]*)\"|([^;\\r\\n]*))");
		return m.Success ? (m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value.Trim()) : null;
	}

	// ---- blank PNG (RGB, one grey level) ----
	static byte[] Png(int w, int h, byte grey)
	{
		int row = w * 3 + 1;
		var raw = new byte[h * row];
		for (int i = 0; i < raw.Length; i++) raw[i] = i % row == 0 ? (byte)0 : grey;
		var z = new MemoryStream();
		using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw);
		var o = new MemoryStream();
		o.Write([137, 80, 78, 71, 13, 10, 26, 10]);
		void Chunk(string t, byte[] d)
		{
			byte[] td = [.. Encoding.ASCII.GetBytes(t), .. d];
			o.Write(BE((uint)d.Length)); o.Write(td); o.Write(BE(Crc(td)));
		}
		Chunk("IHDR", [.. BE((uint)w), .. BE((uint)h), 8, 2, 0, 0, 0]);
		Chunk("IDAT", z.ToArray());
		Chunk("IEND", []);
		return o.ToArray();
	}
	static byte[] BE(uint v) => [(byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v];
	static uint Crc(byte[] b)
	{
		uint c = 0xFFFFFFFF;
		foreach (var v in b) { c ^= v; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1; }
		return ~c;
	}
}
