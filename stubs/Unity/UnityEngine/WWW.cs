// Stand-in for Unity's WWW: real HTTP (HttpClient) or a local file read started in the background; completion is seen from the frame loop (isDone polls the task).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
		readonly Task task;
		byte[] m_bytes = new byte[0];
		string m_error;

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			task = Task.Run(() => Fetch(url, postData, headers));
			UnityHost.TrackRequest(task);
		}

		async Task Fetch(string url, byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				if (!url.StartsWith("http://") && !url.StartsWith("https://"))
				{
					string path = url.StartsWith("file://") ? new Uri(url).LocalPath : url;
					if (File.Exists(path)) m_bytes = await File.ReadAllBytesAsync(path);
					else m_error = "Couldn't open file " + path;
					return;
				}
				var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
				if (postData != null) req.Content = new ByteArrayContent(postData);
				if (headers != null)
					foreach (var h in headers)
						if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value)) req.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
				using var resp = await client.SendAsync(req);
				m_bytes = await resp.Content.ReadAsByteArrayAsync();
				if ((int)resp.StatusCode >= 400) m_error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
			}
			catch (Exception e) { m_error = e.Message; }
		}

		public bool isDone => task.IsCompleted;
		public override bool keepWaiting => !isDone;
		public string error => isDone ? m_error : null;
		public byte[] bytes => isDone ? m_bytes : new byte[0];
		public string text => isDone ? Encoding.UTF8.GetString(m_bytes) : "";
		public void Dispose() { }
	}
}
