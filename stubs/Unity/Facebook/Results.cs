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

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }
		public string UserId { get; private set; }
		public string TokenString { get; private set; }
		internal AccessToken(string userId, string token) { UserId = userId; TokenString = token; }
	}
}
