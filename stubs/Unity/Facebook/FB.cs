// Stand-in for the Facebook SDK's FB class: signs in as a local test account from the FB_TEST_* settings and answers the graph calls from it; no network.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
	public sealed class FB
	{
		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }
		static int requestCount;

		static string Setting(string name, string fallback)
		{
			string v = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(v) ? fallback : v;
		}

		static string UserId { get { return Setting("FB_TEST_USER_ID", "100000000000001"); } }

		// FB_TEST_FRIENDS: "id:name,id:name"; a bare id gets a made-up name.
		static List<KeyValuePair<string, string>> Friends()
		{
			var list = new List<KeyValuePair<string, string>>();
			string s = Environment.GetEnvironmentVariable("FB_TEST_FRIENDS") ?? "100000000000002:Test Friend 2,100000000000003:Test Friend 3";
			foreach (string part in s.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] p = part.Split(new[] { ':' }, 2);
				list.Add(new KeyValuePair<string, string>(p[0].Trim(), p.Length > 1 ? p[1].Trim() : "Test Friend " + (list.Count + 2)));
			}
			return list;
		}

		static Dictionary<string, object> Dict(params object[] kv)
		{
			var d = new Dictionary<string, object>();
			for (int i = 0; i + 1 < kv.Length; i += 2) d[(string)kv[i]] = kv[i + 1];
			return d;
		}

		static Dictionary<string, object> Picture()
		{
			string url = Setting("FB_TEST_PICTURE_URL", "");
			return Dict("data", Dict("height", 50, "width", 50, "is_silhouette", url == "", "url", url));
		}

		/// <summary>
		/// onHideUnity is never called and authResponse is ignored here, while the SDK uses both.
		/// </summary>
		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			IsInitialized = true;
			if (onInitComplete != null) onInitComplete();
		}

		/// <summary>
		/// Does nothing in this stub, while the SDK's ActivateApp logs an app activation event.
		/// </summary>
		public static void ActivateApp() { }

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			Result r;
			if (Environment.GetEnvironmentVariable("FB_LOGIN_CANCEL") == "1")
				r = new Result(Dict("cancelled", true)) { Cancelled = true };
			else
			{
				string token = Setting("FB_TEST_TOKEN", "token-" + UserId);
				AccessToken.CurrentAccessToken = new AccessToken(UserId, token);
				r = new Result(Dict("user_id", UserId, "access_token", token, "granted_permissions", new List<string>(permissions ?? new string[0])));
			}
			if (callback != null) callback(r);
		}

		public static void LogOut() { AccessToken.CurrentAccessToken = null; }

		/// <summary>
		/// method and formData are ignored, and every query is answered as a read of the local test
		/// data, unlike the SDK, which sends the request to the Graph API with that method and
		/// form.
		/// </summary>
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			Result r;
			string[] q = (query ?? "").TrimStart('/').Split('?');
			string[] path = q[0].Split('/');
			string id = path[0] == "me" ? UserId : path[0];
			if (!IsLoggedIn)
				r = new Result(Dict("error", Dict("message", "An active access token must be used")), "An active access token must be used");
			else if (path.Length == 1)
			{
				string name = id == UserId ? Setting("FB_TEST_USER_NAME", "Test User") : null;
				foreach (var f in Friends()) if (f.Key == id) name = f.Value;
				r = name == null ? new Result(Dict("error", Dict("message", "Unknown object " + id)), "Unknown object " + id) : new Result(Dict("id", id, "name", name));
			}
			else if (path.Length == 2 && path[1] == "friends" && id == UserId)
			{
				var data = new List<object>();
				foreach (var f in Friends()) data.Add(Dict("id", f.Key, "name", f.Value, "picture", Picture()));
				r = new Result(Dict("data", data, "paging", Dict(), "summary", Dict("total_count", data.Count)));
			}
			else if (path.Length == 2 && path[1] == "picture")
				r = new Result(Picture());
			else
				r = new Result(Dict("error", Dict("message", "Unsupported query " + query)), "Unsupported query " + query);
			if (callback != null) callback(r);
		}

		/// <summary>
		/// Every share field is ignored and no dialog opens, unlike the SDK; the callback only gets
		/// a post id built from the user id and a counter.
		/// </summary>
		public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "", string linkDescription = "", Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
		{
			if (callback != null) callback(new Result(Dict("postId", UserId + "_" + (++requestCount))));
		}

		/// <summary>
		/// message, filters, excludeIds, maxRecipients, data and title are ignored and no dialog
		/// opens, unlike the SDK.
		/// </summary>
		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
		{
			var ids = new List<string>();
			if (to != null) ids.AddRange(to);
			else foreach (var f in Friends()) ids.Add(f.Key);
			if (callback != null) callback(new Result(Dict("request", (++requestCount).ToString(), "to", ids)));
		}

		public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback)
		{
			string url = Setting("FB_TEST_APP_LINK", "");
			if (callback != null) callback(new Result(Dict("url", url)) { Url = url });
		}

		public sealed class Mobile
		{
			public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
			{
				if (callback != null) callback(new Result(Dict("didComplete", true)));
			}
		}
	}
}
