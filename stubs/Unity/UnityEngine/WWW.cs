// Stand-in for Unity's WWW: real HTTP (HttpClient) or local file reads started in the background; completion is seen from the frame loop (isDone polls the task).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		readonly Task task;
		byte[] m_bytes = new byte[0];
		string m_error;
		Dictionary<string, string> m_headers = new Dictionary<string, string>();
		Texture2D m_texture;

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, byte[] postData) : this(url, postData, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			task = Task.Run(() => Fetch(url, postData, headers));
			UnityHost.TrackRequest(task);
		}

		async Task Fetch(string url, byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				if (!url.StartsWith("http://") && !url.StartsWith("https://"))
				{
					string path = url.StartsWith("jar:") ? url.Substring(4) : url;
					if (path.StartsWith("file://")) path = path.Substring(7);
					if (!File.Exists(path)) { m_error = "Couldn't open file " + path; return; }
					m_bytes = await File.ReadAllBytesAsync(path, cancel.Token);
					return;
				}
				var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
				if (postData != null) req.Content = new ByteArrayContent(postData);
				if (headers != null)
					foreach (var h in headers)
						if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
							req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
				using var resp = await client.SendAsync(req, cancel.Token);
				m_bytes = await resp.Content.ReadAsByteArrayAsync(cancel.Token);
				var hs = new Dictionary<string, string>();
				foreach (var h in resp.Headers) hs[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
				foreach (var h in resp.Content.Headers) hs[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
				hs["STATUS"] = "HTTP/1.1 " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
				m_headers = hs;
				if ((int)resp.StatusCode >= 400) m_error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
			}
			catch (Exception e) { m_error = e is OperationCanceledException ? "Request aborted" : e.Message; }
		}

		public string url { get; }
		public bool isDone => task.IsCompleted;
		public float progress => isDone ? 1 : 0;
		public float uploadProgress => isDone ? 1 : 0;
		public override bool keepWaiting => !isDone;
		public string error => isDone ? m_error : null;
		public byte[] bytes => isDone ? m_bytes : new byte[0];
		public int bytesDownloaded => bytes.Length;
		public string text => isDone ? Encoding.UTF8.GetString(m_bytes) : "";
		public Dictionary<string, string> responseHeaders => isDone ? m_headers : new Dictionary<string, string>();
		public Texture2D texture { get { if (m_texture == null) { m_texture = new Texture2D(2, 2); m_texture.LoadImage(bytes); } return m_texture; } }
		public void LoadImageIntoTexture(Texture2D tex) => tex.LoadImage(bytes);
		public static string EscapeURL(string s) => Uri.EscapeDataString(s);
		public static string UnEscapeURL(string s) => Uri.UnescapeDataString(s);
		public void Dispose() { if (!task.IsCompleted) cancel.Cancel(); }
	}
}
