// Stand-in for the game server's per-user records: one user's state, kept in memory for the life of the process.
using System;
using System.Collections.Generic;

namespace GameServer
{
	public sealed class Buddy
	{
		public string code; public int tier, exp, breakCount, newFlag = 1; public long acqTime;
	}

	public sealed class Mail
	{
		public long id, from; public int mailType, attachType, attachCount; public string attachCode, message, messageKey, snsId, userName; public long expires;
	}

	public sealed class User
	{
		public long userId, gameId; public string mid, snsId, token, hmacKey, name; public int userType, prologFlag;
		public int chargedRuby, freeRuby, chargedCoin, freeCoin, gachaTicket, coinGachaTicket;
		public int hearts; public long heartAt, infHeartUntil;      // heartAt: when the running refill started
		public Dictionary<string, int> items = new Dictionary<string, int>();
		public Dictionary<string, Buddy> chars = new Dictionary<string, Buddy>();
		public string curChar;
		public int maxEpisode = 1, maxStage = 1;                   // 1-based; maxStage counts across episodes
		public Dictionary<int, int[]> stages = new Dictionary<int, int[]>(); // global stage -> {score, star}
		public List<Mail> mail = new List<Mail>();
		public HashSet<long> friends = new HashSet<long>();
		public Dictionary<long, long> heartSent = new Dictionary<long, long>(), heartAsked = new Dictionary<long, long>();
		public HashSet<int> questsDone = new HashSet<int>(), tutorialsDone = new HashSet<int>();
		public HashSet<string> payloads = new HashSet<string>();
		public long rouletteNext; public int rouletteCount, rouletteRewarded;
		public int boxGrade, boxKeys; public long boxUntil;
		public HashSet<int> clearEventsDone = new HashSet<int>(), massMessagesSent = new HashSet<int>();
		public Dictionary<int, int> challengeBest = new Dictionary<int, int>();
		public Dictionary<string, long> setRewardAt = new Dictionary<string, long>();
		public Dictionary<string, long> sellCoolUntil = new Dictionary<string, long>();
		public HashSet<string> packagesBought = new HashSet<string>();
		public long createdAt;

		public int Ruby => chargedRuby + freeRuby;
		public int Coin => chargedCoin + freeCoin;
		public bool SpendRuby(int n) { if (Ruby < n) return false; int f = Math.Min(freeRuby, n); freeRuby -= f; chargedRuby -= n - f; return true; }
		public bool SpendCoin(int n) { if (Coin < n) return false; int f = Math.Min(freeCoin, n); freeCoin -= f; chargedCoin -= n - f; return true; }
	}
}
