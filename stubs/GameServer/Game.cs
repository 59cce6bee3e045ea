// Stand-in for the game's server: reads RequestPacketFrame {code, data}, answers ToC_<code> from user state and master data.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public sealed class Refuse : Exception
	{
		public readonly int code;
		public Refuse(int code, string msg) : base(msg) { this.code = code; }
	}

	public sealed partial class Game
	{
		public readonly DataFiles data;
		public readonly List<User> users = new List<User>();
		readonly object gate = new object();
		readonly Random rnd = new Random();
		long nextId = 1000;
		static readonly string[] noToken = { "guestlogin", "login" };

		public string dataUrl = "";   // the data server's address, for the notice images it serves
		public Game(DataFiles data) { this.data = data; }

		public static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

		public User FindByToken(string token) { lock (gate) return users.FirstOrDefault(u => u.token == token); }

		public (int status, string json, string code, int error) Handle(byte[] body)
		{
			string code = "?";
			try
			{
				var frame = JObject.Parse(Encoding.UTF8.GetString(body));
				code = (string)frame["code"] ?? "";
				var d = frame["data"] as JObject ?? new JObject();
				string token = d["accessToken"]?.Type == JTokenType.String ? (string)d["accessToken"] : null;
				var m = typeof(Game).GetMethod("h_" + code, BindingFlags.NonPublic | BindingFlags.Instance);
				if (m == null) throw new Refuse(10001, "unknown packet code " + code);
				object reply;
				lock (gate)
				{
					User u = users.FirstOrDefault(x => token != null && x.token == token);
					if (u == null && !noToken.Contains(code)) throw new Refuse(20001, "invalid access token");
					if (u != null) Refill(u);
					try { reply = m.Invoke(this, new object[] { u, d }); }
					catch (TargetInvocationException e) when (e.InnerException != null) { throw e.InnerException; }
					var j = JObject.FromObject(reply ?? new object());
					User who = u ?? users.FirstOrDefault(x => x.token != null && x.token == (string)j["accessToken"]);
					if (who != null) FillUserState(j, who);
					return Ok(code, j);
				}
			}
			catch (Refuse r) { return Fail(code, r.code, r.Message); }
			catch (JsonException e) { return Fail(code, 10002, "bad request: " + e.Message); }
		}

		/// <summary>Adds the user's common state (ToC_UBase: coins, rubies, hearts, heart times, tickets) to the reply.</summary>
		void FillUserState(JObject j, User u)
		{
			j["userCoin"] = u.Coin; j["userRuby"] = u.Ruby; j["userHeart"] = u.hearts;
			j["userHeartCoolTime"] = HeartCoolTime(u); j["userinfHeartTime"] = (int)Math.Max(0, u.infHeartUntil - Now);
			j["userGachaTicket"] = u.gachaTicket; j["userCoinGachaTicket"] = u.coinGachaTicket;
		}

		(int, string, string, int) Ok(string code, JObject reply) => (200, reply.ToString(Formatting.None), code, 0);

		(int, string, string, int) Fail(string code, int err, string msg) =>
			(500, JsonConvert.SerializeObject(new ToC_Error { errCode = err, errMsg = "SERVER_ERROR_" + err, errMsgEx = "" }), code + " (" + msg + ")", err);

		// ---- master data ----
		string Start(string key, string dflt)
		{
			var r = data.Rows("PlayData.db", "SELECT startvalue FROM start_data WHERE startkey = $1", key);
			if (r.Count > 0 && r[0]["startvalue"] != null) return Convert.ToString(r[0]["startvalue"]);
			r = data.Rows("Server.db", "SELECT value FROM settings WHERE key = $1", key);
			return r.Count > 0 && r[0]["value"] != null ? Convert.ToString(r[0]["value"]) : dflt;
		}
		int StartInt(string key, int dflt) => int.TryParse(Start(key, null), out int v) ? v : dflt;
		int HeartMax => StartInt("heart_max", 5);
		int HeartCool => Math.Max(1, StartInt("heart_cooltime", 1800));
		int StagesPerEpisode => Math.Max(1, StartInt("episode_maxstage", 17));

		/// <summary>Number of episodes: the Episode{n}.ep level files the data server holds (n ≥ 1).</summary>
		int EpisodeCount
		{
			get
			{
				int n = 0;
				foreach (var f in data.Scan().Keys)
				{
					string b = System.IO.Path.GetFileName(f);
					if (b.StartsWith("Episode") && b.EndsWith(".ep") && int.TryParse(b.Substring(7, b.Length - 10), out int e) && e > n) n = e;
				}
				return Math.Max(1, n);
			}
		}

		// ---- hearts ----
		void Refill(User u)
		{
			long now = Now;
			if (u.hearts >= HeartMax) { u.heartAt = now; return; }
			long n = (now - u.heartAt) / HeartCool;
			if (n <= 0) return;
			u.hearts = (int)Math.Min(HeartMax, u.hearts + n);
			u.heartAt = u.hearts >= HeartMax ? now : u.heartAt + n * HeartCool;
		}
		int HeartCoolTime(User u) => u.hearts >= HeartMax ? 0 : (int)Math.Max(0, HeartCool - (Now - u.heartAt));
		void AddHearts(User u, int n) { if (u.hearts >= HeartMax) u.heartAt = Now; u.hearts += n; }
		void UseHeart(User u)
		{
			if (u.infHeartUntil > Now) return;
			if (u.hearts <= 0) throw new Refuse(30001, "not enough hearts");
			if (u.hearts >= HeartMax) u.heartAt = Now;
			u.hearts--;
		}
	}
}
