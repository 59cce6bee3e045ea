// Stand-in for the game's server and its data (download) server: HTTP on 127.0.0.1, user state in memory.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace GameServer
{
	public sealed class Server
	{
		public int Port { get; private set; }
		public DataFiles Data { get; private set; }
		public Game Game { get; private set; }
		public string Url => "http://127.0.0.1:" + Port + "/";
		HttpListener listener;

		/// <summary>Starts serving on 127.0.0.1:`port` (0: a free port) with data/ from `dataDir` (null: DATA_DIR or the repo's data/).</summary>
		public static Server Start(int port, string dataDir)
		{
			if (port == 0) { var l = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0); l.Start(); port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop(); }
			var s = new Server { Port = port };
			s.Data = new DataFiles(dataDir ?? DataFiles.FindDataDir());
			s.Game = new Game(s.Data) { dataUrl = s.Url + "data/" };
			s.listener = new HttpListener();
			s.listener.Prefixes.Add(s.Url);
			s.listener.Start();
			Task.Run(s.Loop);
			Console.WriteLine($"GameServer: listening on {s.Url}, data from {s.Data.Dir}");
			return s;
		}

		public void Stop()
		{
			if (!listener.IsListening) return;
			try { listener.Stop(); listener.Close(); } catch (ObjectDisposedException) { }
			Data.Delete();
		}

		async Task Loop()
		{
			while (listener.IsListening)
			{
				HttpListenerContext ctx;
				try { ctx = await listener.GetContextAsync(); } catch { return; }
				_ = Task.Run(() => Handle(ctx));
			}
		}

		void Handle(HttpListenerContext ctx)
		{
			var req = ctx.Request;
			string path = Uri.UnescapeDataString(req.Url.AbsolutePath);
			int status = 200; byte[] body; string type = "application/json"; string note;
			try
			{
				if (path.StartsWith("/data/"))
				{
					body = Data.Get(path.Substring(6));
					if (body == null) { status = 404; body = Encoding.UTF8.GetBytes("not found"); type = "text/plain"; }
					else type = "application/octet-stream";
					note = req.HttpMethod + " " + path + " " + status + " " + body.Length + "B";
				}
				else
				{
					var ms = new MemoryStream();
					req.InputStream.CopyTo(ms);
					var r = Game.Handle(ms.ToArray());
					status = r.status; body = Encoding.UTF8.GetBytes(r.json);
					note = req.HttpMethod + " " + path + " " + r.code + " -> " + status + (r.error != 0 ? " errCode " + r.error : "");
				}
			}
			catch (Exception e)
			{
				status = 500; body = Encoding.UTF8.GetBytes("{\"errCode\":10000,\"errMsg\":\"SERVER_ERROR_10000\"}");
				note = req.HttpMethod + " " + path + " exception " + e;
			}
			Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + note);
			try
			{
				ctx.Response.StatusCode = status;
				ctx.Response.ContentType = type;
				ctx.Response.ContentLength64 = body.Length;
				ctx.Response.OutputStream.Write(body, 0, body.Length);
				ctx.Response.Close();
			}
			catch (Exception) { }
		}
	}
}
