// Stand-in for the Growthy analytics SDK: records its state and what is sent; nothing leaves the machine.
using System;

namespace Growthy
{
	public class GrowthyInfo
	{
		public string countryCode;
	}

	public class Growthy
	{
		public enum GrowthySDKPhase { RELEASE }
		public enum UserLoginType { Anonymous, Normal }

		static bool initialized, started;
		public static string LoginUser { get; private set; }
		public static int LoginType { get; private set; }
		public static string LastProfile { get; private set; }

		public static void initialize(string appId, string phase) { initialized = true; }
		public static void initialize(string appId, GrowthySDKPhase phase) { initialized = true; }
		public static bool isInitialized() { return initialized; }

		public static GrowthyInfo getGrowthyClientInfo()
		{
			string cc = Environment.GetEnvironmentVariable("GROWTHY_COUNTRY");
			return new GrowthyInfo { countryCode = string.IsNullOrEmpty(cc) ? "KR" : cc };
		}

		public static void start() { if (initialized) started = true; }
		public static void stop() { started = false; }
		public static bool isStarted() { return started; }
		public static void setLoginUser(string mid, int loginType) { LoginUser = mid; LoginType = loginType; }
		public static void sendProfile(string json, bool isUpdate) { LastProfile = json; }
	}
}
