/*
 * Exercises NetworkManager's request path and how each failure maps to an ErrorReason. The replies
 * come from the in-process GameServer or from raw loopback TCP listeners that stay silent, send a
 * malformed body, or are not listening at all. Send subscribes to onRequestError filtered by
 * packet identity, sends the packet, and pumps real-time frames until either callback fires. The
 * later tests build a PopupManager so errors open a PopupSystem, and check what its OK does. The
 * constructor and Dispose reset user data and restore the game server URL, because all tests share
 * this static state.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

/// <summary>
/// Requests through NetworkManager: to the server stand-in, and to small local sockets that
/// never answer or answer garbage, for each ErrorReason.
/// </summary>
public class NetworkManagerTests : IDisposable
{
	/// <summary>
	/// The gate and URL are static, so one server starts for the whole process, whatever instance
	/// asks first.
	/// </summary>
	static readonly object serverGate = new object();
	static string serverUrl;
	readonly string savedUrl = BTBuildHelper.gameServerUrl;

	public NetworkManagerTests()
	{
		UnityHost.Reset();
		GlobalDataManager.ClearUserData();
	}

	public void Dispose()
	{
		BTBuildHelper.gameServerUrl = savedUrl;
		GlobalDataManager.ClearUserData();
	}

	/// <summary>Starts the server stand-in (stubs/GameServer) in this process once for these tests.</summary>
	static string Server()
	{
		lock (serverGate)
			return serverUrl ?? (serverUrl = GameServer.Server.Start(GameHarness.FreePort(), DataFolder.Path).Url);
	}

	/// <summary>Runs frames paced to the real clock until done() or the limit.</summary>
	static void RunUntil(Func<bool> done, float seconds = 20f)
	{
		// Returns once done() holds or the limit passes, without failing; callers assert on the
		// result.
		var watch = Stopwatch.StartNew();
		while (!done() && watch.Elapsed.TotalSeconds < seconds)
			UnityHost.RunRealtime(0.02f);
	}

	/// <summary>Sends one packet and runs frames until its reply or its error arrives.</summary>
	static (ToC_Base reply, NetworkManager.ErrorReason? reason, object errorData) Send(ToS_Base packet)
	{
		ToC_Base reply = null;
		NetworkManager.ErrorReason? reason = null;
		object errorData = null;
		bool done = false;
		// Compares the request by reference, so only errors for this packet count; handlers from
		// earlier calls stay attached but ignore other packets.
		NetworkManager.instance.onRequestError += (req, r, data, cb) => { if (req == packet) { reason = r; errorData = data; done = true; } };
		NetworkManager.instance.sendPacket(packet, res => { reply = res; done = true; });
		RunUntil(() => done);
		Assert.True(done, "no reply and no error");
		return (reply, reason, errorData);
	}

	[Fact]
	public void GuestLoginThenLoungeFillsUserData()
	{
		BTBuildHelper.gameServerUrl = Server();
		// A guest login with an empty mid, whose token and HMAC key are then stored for the lounge
		// request.
		var login = Send(new ToS_guestlogin { mid = "", osType = 3, region = "KR", language = "EN" });
		Assert.Null(login.reason);
		var res = Assert.IsType<ToC_guestlogin>(login.reply);
		Assert.False(string.IsNullOrEmpty(res.accessToken));
		GlobalDataManager.UserData.userID = res.userId;
		GlobalDataManager.UserData.accessToken = res.accessToken;
		NetworkManager.instance.hmac = Convert.FromBase64String(res.hmacKey);

		var lounge = new ToS_lounge { episode = 1 };
		var reply = Send(lounge);
		Assert.Null(reply.reason);
		var l = Assert.IsType<ToC_lounge>(reply.reply);
		// sendPacket writes the stored token into the outgoing packet, so the lounge packet ends
		// up carrying the login's token.
		Assert.Equal(res.accessToken, lounge.accessToken);
		Assert.True(l.maxEpisode >= 1 && l.maxStage >= 1);
		Assert.NotEmpty(l.stages);
		Assert.True(GlobalDataManager.UserData.userHeart > 0);
		// The stored coin total is the charged coin plus the free coin, and packetUpdTime must be
		// within 30 s of now.
		Assert.Equal(l.chargedCoin + l.freeCoin, GlobalDataManager.UserData.userCoin);
		Assert.InRange(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - GlobalDataManager.UserData.packetUpdTime, 0, 30);
	}

	[Fact]
	public void ErrorReplyIsServerErrorWithToCError()
	{
		BTBuildHelper.gameServerUrl = Server();
		// An unknown token makes the server reply with an error, reported as serverError with the
		// ToC_Error JSON, code 20001, as errorData.
		GlobalDataManager.UserData.accessToken = "not a token";
		var r = Send(new ToS_lounge { episode = 1 });
		Assert.Null(r.reply);
		Assert.Equal(NetworkManager.ErrorReason.serverError, r.reason);
		var error = (ToC_Error)JsonFx.Json.JsonReader.Deserialize(r.errorData.ToString(), typeof(ToC_Error));
		Assert.Equal(20001, error.errCode);
	}

	/// <summary>A socket that accepts and reads, then writes answer (or nothing) and keeps the connection open.</summary>
	static string FakeServer(string answer, CancellationToken stop)
	{
		// Port 0 lets the system pick a free port, and the URL is built from the bound endpoint.
		var l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		Task.Run(async () =>
		{
			// Cancelling stops the listener, which makes the pending accept throw; the empty catch
			// ends the loop.
			using (stop.Register(() => l.Stop()))
				try
				{
					while (true)
					{
						var c = await l.AcceptTcpClientAsync();
						var s = c.GetStream();
						// Reads once, up to 64 KiB, without parsing the request. The answer is
						// written as Latin-1, so each character becomes one byte. The connection
						// is left open, so a null answer makes the client wait until it times out.
						int read = await s.ReadAsync(new byte[65536], 0, 65536);
						if (answer != null)
						{
							byte[] b = Encoding.Latin1.GetBytes(answer);
							await s.WriteAsync(b, 0, b.Length);
						}
					}
				}
				catch (Exception) { }
		});
		return "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port + "/";
	}

	[Fact]
	public void NoReplyIsTimeout()
	{
		using (var stop = new CancellationTokenSource())
		{
			BTBuildHelper.gameServerUrl = FakeServer(null, stop.Token);
			// A one-second timeout keeps the wait short.
			NetworkManager.instance.timeout = 1f;
			var packet = new ToS_heartbeat();
			var r = Send(packet);
			Assert.Equal(NetworkManager.ErrorReason.timeout, r.reason);
			Assert.Null(r.reply);
		}
	}

	[Fact]
	public void UnreadableReplyIsPacketParsingError()
	{
		using (var stop = new CancellationTokenSource())
		{
			// Content-Length 9 matches the nine characters of the body, and errorData is that raw
			// body.
			BTBuildHelper.gameServerUrl = FakeServer("HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: 9\r\nConnection: close\r\n\r\n<html>no!", stop.Token);
			var r = Send(new ToS_heartbeat());
			Assert.Equal(NetworkManager.ErrorReason.packetParsingError, r.reason);
			Assert.Equal("<html>no!", r.errorData);
		}
	}

	[Fact]
	public void RefusedConnectionIsWwwError()
	{
		// A free port with no listener refuses the connection, which is reported as wwwError.
		BTBuildHelper.gameServerUrl = "http://127.0.0.1:" + GameHarness.FreePort() + "/";
		var r = Send(new ToS_heartbeat());
		Assert.Equal(NetworkManager.ErrorReason.wwwError, r.reason);
	}

	/// <summary>
	/// An empty MonoBehaviour used only to run the TinyWWW coroutines.
	/// </summary>
	class Runner : MonoBehaviour { }

	[Fact]
	public void TinyWWWReportsStatus()
	{
		using (var stop = new CancellationTokenSource())
		{
			string silent = FakeServer(null, stop.Token);
			string ok = FakeServer("HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nhi", stop.Token);
			string missing = FakeServer("HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n", stop.Token);
			var got = new System.Collections.Generic.Dictionary<string, (int, string)>();
			var runner = new GameObject("runner").AddComponent<Runner>();
			// Expected TinyWWW statuses: 0 with the text for a 200 reply, 2 for a 404, and 1 for a
			// silent server after a 1 s timeout. The getBytes overload given false must not call
			// back, so the run waits for only three results.
			runner.StartCoroutine(Coroutines.TinyWWW.getText(ok + "info.json", 5, (s, t) => got["ok"] = (s, t)));
			runner.StartCoroutine(Coroutines.TinyWWW.getText(missing + "x", 5, (s, t) => got["missing"] = (s, t)));
			runner.StartCoroutine(Coroutines.TinyWWW.getBytes(silent + "x", 1, (s, b) => got["silent"] = (s, null)));
			runner.StartCoroutine(Coroutines.TinyWWW.getBytes(silent + "y", 1, false, (s, b) => got["unchecked"] = (s, null)));
			RunUntil(() => got.Count == 3, 10f);
			Assert.Equal((0, "hi"), got["ok"]);
			Assert.Equal(2, got["missing"].Item1);
			Assert.Equal(1, got["silent"].Item1);
			Assert.False(got.ContainsKey("unchecked"));
		}
	}

	/// <summary>PopupManager as a scene holds it (a blank object, its children made on first use), subscribed to onRequestError in Awake.</summary>
	static PopupManager Popups()
	{
		// One frame after adding the component lets Awake run, so PopupManager is subscribed to
		// onRequestError before any request is sent.
		UnityHost.Blank("UI Root");
		var pm = UnityHost.Blank("PopupManager").AddComponent<PopupManager>();
		UnityHost.Frame();
		return pm;
	}

	static PopupSystem OpenSystemPopup() => PopupManager.instance.FindOpenPopup<PopupSystem>();

	[Fact]
	public void TimeoutPopupResendsTheSameRequestOnOk()
	{
		Popups();
		using (var stop = new CancellationTokenSource())
		{
			BTBuildHelper.gameServerUrl = FakeServer(null, stop.Token);
			NetworkManager.instance.timeout = 1f;
			ToC_Base reply = null;
			NetworkManager.instance.sendPacket(new ToS_guestlogin { mid = "", osType = 3, region = "KR", language = "EN" }, res => reply = res);
			RunUntil(() => OpenSystemPopup() != null, 10f);
			var popup = OpenSystemPopup();
			Assert.NotNull(popup);
			Assert.Equal("ERROR_NETWORK", popup.txt_SystemDesc.labelKey);
			// Pointing the URL at the real server before OK means the resent request reaches it,
			// and the original callback receives the login reply.
			BTBuildHelper.gameServerUrl = Server();
			popup.onClickedOk.Invoke(popup.gameObject);
			RunUntil(() => reply != null);
			Assert.False(string.IsNullOrEmpty(Assert.IsType<ToC_guestlogin>(reply).accessToken));
		}
	}

	[Theory]
	[InlineData("parse")]
	[InlineData("www")]
	[InlineData("token")]
	public void FailurePopupClearsUserAndGoesToTitleOnOk(string kind)
	{
		Popups();
		bool titleBuilt = false;
		UnityHost.RegisterScene("Title", () => titleBuilt = true);
		using (var stop = new CancellationTokenSource())
		{
			// parse answers 200 with the three-character body "{{{", www uses a port with no
			// listener, and token reaches the real server with the token "expired"; the reply
			// callback fails the test if it ever runs.
			BTBuildHelper.gameServerUrl = kind == "parse" ? FakeServer("HTTP/1.1 200 OK\r\nContent-Length: 3\r\nConnection: close\r\n\r\n{{{", stop.Token)
				: kind == "www" ? "http://127.0.0.1:" + GameHarness.FreePort() + "/" : Server();
			GlobalDataManager.UserData.accessToken = "expired";
			GlobalDataManager.UserData.userCoin = 5;
			NetworkManager.instance.sendPacket(new ToS_lounge { episode = 1 }, res => Assert.Fail("no reply expected"));
			RunUntil(() => OpenSystemPopup() != null, 10f);
			var popup = OpenSystemPopup();
			Assert.NotNull(popup);
			// Only the token case shows SERVER_ERROR_20001; OK in every case loads Title, clears
			// the token and resets the coin from 5 to 0.
			Assert.Equal(kind == "token" ? "SERVER_ERROR_20001" : "ERROR_NETWORK", popup.txt_SystemDesc.labelKey);
			popup.onClickedOk.Invoke(popup.gameObject);
			RunUntil(() => titleBuilt, 10f);
			Assert.True(titleBuilt);
			Assert.Null(GlobalDataManager.UserData.accessToken);
			Assert.Equal(0, GlobalDataManager.UserData.userCoin);
		}
	}

	[Fact]
	public void DownloadedImageLandsOnTheSprite()
	{
		using (var stop = new CancellationTokenSource())
		{
			string png = "\x89PNG\r\n\x1a\n\0\0\0\rIHDR\0\0\0\x40\0\0\0\x20";
			// The body is sent byte for byte through Latin-1, and the sprite is expected to come
			// out 64 by 32.
			string url = FakeServer("HTTP/1.1 200 OK\r\nContent-Type: image/png\r\nContent-Length: 24\r\nConnection: close\r\n\r\n" + png, stop.Token);
			var banner = new GameObject("banner").AddComponent<UI2DSprite>();
			NetworkManager.instance.sendDownloadImg(url + "banner.png", banner, true);
			RunUntil(() => banner.sprite2D != null, 10f);
			Assert.Equal(64f, banner.sprite2D.rect.width);
			Assert.Equal(32f, banner.sprite2D.rect.height);
		}
	}

	[Fact]
	public void TinyWWWFetchesTheDataServerFileList()
	{
		string text = null;
		int status = -1;
		var runner = new GameObject("runner").AddComponent<Runner>();
		// The same GameServer also serves the data path; status 0 and a body containing "files"
		// are expected.
		runner.StartCoroutine(Coroutines.TinyWWW.getText(Server() + "data/aos/info.json", 10, (s, t) => { status = s; text = t; }));
		RunUntil(() => status >= 0, 15f);
		Assert.Equal(0, status);
		Assert.Contains("\"files\"", text);
	}
}
