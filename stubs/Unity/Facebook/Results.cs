// Stand-in for the Facebook SDK's result types, delegates and AccessToken (Facebook.Unity).
using System.Collections.Generic;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod { GET, POST, DELETE }

	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
		string RawResult { get; }
		IDictionary<string, object> ResultDictionary { get; }
	}

	public interface ILoginResult : IResult { }
	public interface IGraphResult : IResult { }
	public interface IShareResult : IResult { }
	public interface IAppRequestResult : IResult { }
	public interface IAppInviteResult : IResult { }
	public interface IAppLinkResult : IResult { string Url { get; } }

	class Result : ILoginResult, IGraphResult, IShareResult, IAppRequestResult, IAppInviteResult, IAppLinkResult
	{
		public string Error { get; set; }
		public bool Cancelled { get; set; }
		public string RawResult { get; set; }
		public IDictionary<string, object> ResultDictionary { get; set; }
		public string Url { get; set; }

		internal Result(Dictionary<string, object> data, string error = null)
		{
			Error = error;
			ResultDictionary = data;
			RawResult = Newtonsoft.Json.JsonConvert.SerializeObject(data);
		}
	}

	/// <summary>
	/// Holds only a user id and a token string, while the SDK's AccessToken also carries
	/// permissions and an expiry time.
	/// </summary>
	public class AccessToken
	{
		// The SDK keeps the token on the device between starts: a file in the device's data folder, removed by LogOut.
		static string File => System.IO.Path.Combine(UnityEngine.UnityHost.DataPath, "shared_prefs", "facebook_access_token");
		public static AccessToken CurrentAccessToken
		{
			get { string[] t = System.IO.File.Exists(File) ? System.IO.File.ReadAllLines(File) : new string[0]; return t.Length == 2 ? new AccessToken(t[0], t[1]) : null; }
			internal set
			{
				if (value == null) { if (System.IO.File.Exists(File)) System.IO.File.Delete(File); }
				else { System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(File)); System.IO.File.WriteAllLines(File, new[] { value.UserId, value.TokenString }); }
			}
		}
		public string UserId { get; private set; }
		public string TokenString { get; private set; }
		internal AccessToken(string userId, string token) { UserId = userId; TokenString = token; }
	}
}
