// Stand-in of the Unity engine: WWW (real HTTP through one shared HttpClient, file:// from disk), WWWForm, Ping.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		static readonly HttpClient http = new HttpClient(new HttpClientHandler { UseCookies = false }) { Timeout = TimeSpan.FromSeconds(60) };
		internal static int pending;
		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		volatile bool done;
		byte[] data = new byte[0];
		long total = -1, received;
		string err;
		Texture2D tex;
		public string url { get; }
		public Dictionary<string, string> responseHeaders { get; private set; } = new Dictionary<string, string>();

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
		public WWW(string url, byte[] postData) : this(url, postData, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase)) { ReadFile(); return; }
			Interlocked.Increment(ref pending);
			_ = Run(postData, headers);
		}

		void ReadFile()
		{
			var p = Uri.UnescapeDataString(url.Substring(5));
			while (p.StartsWith("//")) p = p.Substring(1);
			if (p.Length > 2 && p[0] == '/' && p[2] == ':') p = p.Substring(1);
			try { data = File.ReadAllBytes(p); total = received = data.Length; }
			catch (Exception e) { err = "Couldn't open file " + p + ": " + e.Message; }
			done = true;
		}

		async Task Run(byte[] post, Dictionary<string, string> headers)
		{
			try
			{
				var req = new HttpRequestMessage(post == null ? HttpMethod.Get : HttpMethod.Post, url);
				string type = "application/x-www-form-urlencoded";
				if (post != null) req.Content = new ByteArrayContent(post);
				if (headers != null)
					foreach (var kv in headers)
					{
						if (kv.Value == null) continue;
						if (kv.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) type = kv.Value;
						else if (!req.Headers.TryAddWithoutValidation(kv.Key, kv.Value)) req.Content?.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
					}
				if (post != null) req.Content.Headers.TryAddWithoutValidation("Content-Type", type);
				using (var resp = await http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, cancel.Token))
				{
					var h = new Dictionary<string, string> { ["STATUS"] = "HTTP/" + resp.Version + " " + (int)resp.StatusCode + " " + resp.ReasonPhrase };
					foreach (var kv in resp.Headers.Concat(resp.Content.Headers)) h[kv.Key.ToUpperInvariant()] = string.Join(", ", kv.Value);
					responseHeaders = h;
					total = resp.Content.Headers.ContentLength ?? -1;
					var ms = new MemoryStream();
					using (var s = await resp.Content.ReadAsStreamAsync(cancel.Token))
					{
						var buf = new byte[16384];
						int n;
						while ((n = await s.ReadAsync(buf, 0, buf.Length, cancel.Token)) > 0) { ms.Write(buf, 0, n); received += n; }
					}
					data = ms.ToArray();
					if (!resp.IsSuccessStatusCode) err = (int)resp.StatusCode + " " + resp.ReasonPhrase;
				}
			}
			catch (Exception e) { err = e.InnerException != null ? e.InnerException.Message : e.Message; }
			finally { done = true; Interlocked.Decrement(ref pending); }
		}

		public bool isDone => done;
		public string error => done ? err : null;
		public byte[] bytes => done ? data : new byte[0];
		public string text { get { if (!done) return ""; var s = Encoding.UTF8.GetString(data); return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s; } }
		public float progress => done ? 1f : total > 0 ? (float)received / total : 0f;
		public float uploadProgress => done || received > 0 || total >= 0 ? 1f : 0f;
		public Texture2D texture { get { if (tex == null) { tex = new Texture2D(2, 2); if (done) tex.LoadImage(data); } return tex; } }
		public AudioClip GetAudioClip(bool threeD) => GetAudioClip(threeD, false);
		public AudioClip GetAudioClip(bool threeD, bool stream) => GetAudioClip(threeD, stream, AudioType.UNKNOWN);
		/// <summary>
		/// threeD, stream and audioType are all ignored here, unlike Unity, which uses them to
		/// build the clip.
		/// </summary>
		public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType) => AudioClip.FromData(Path.GetFileNameWithoutExtension(url.Split('?')[0]), this);
		public void Dispose() { if (!done) cancel.Cancel(); }
		public static string EscapeURL(string s) => WebUtility.UrlEncode(s);
	}

	public class WWWForm
	{
		readonly List<(string name, byte[] value, string file, string mime)> fields = new List<(string, byte[], string, string)>();
		readonly string boundary = "StandInBoundary" + Guid.NewGuid().ToString("N");
		bool files;
		public void AddField(string fieldName, string value) => fields.Add((fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null));
		public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
		public void AddBinaryData(string fieldName, byte[] contents) => AddBinaryData(fieldName, contents, null, null);
		public void AddBinaryData(string fieldName, byte[] contents, string fileName) => AddBinaryData(fieldName, contents, fileName, null);
		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
		{
			files = true;
			fields.Add((fieldName, contents ?? new byte[0], fileName ?? "file.dat", mimeType ?? "application/octet-stream"));
		}
		public Dictionary<string, string> headers => new Dictionary<string, string> { ["Content-Type"] = files ? "multipart/form-data; boundary=" + boundary : "application/x-www-form-urlencoded" };
		public byte[] data
		{
			get
			{
				if (!files) return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => WWW.EscapeURL(f.name) + "=" + WWW.EscapeURL(Encoding.UTF8.GetString(f.value)))));
				var ms = new MemoryStream();
				void W(string s) { var b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
				foreach (var f in fields)
				{
					W("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.name + "\"");
					W(f.file != null ? "; filename=\"" + f.file + "\"\r\nContent-Type: " + f.mime + "\r\n\r\n" : "\r\nContent-Type: text/plain; charset=utf-8\r\n\r\n");
					ms.Write(f.value, 0, f.value.Length);
					W("\r\n");
				}
				W("--" + boundary + "--\r\n");
				return ms.ToArray();
			}
		}
	}

	public sealed class Ping
	{
		public Ping(string address) { }
		/// <summary>
		/// Every ping is done at once with a time of 0, and nothing is sent to the address; Unity's
		/// Ping measures a real round trip.
		/// </summary>
		public bool isDone => true;
		public int time => 0;
	}
}
