// Stand-in for the game server's packet handlers: one method h_<code> per request code, each reads and changes the user's state.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public sealed partial class Game
	{
		// ---- log-in ----
		User NewUser()
		{
			var u = new User { userId = ++nextId, gameId = nextId + 100000, mid = Guid.NewGuid().ToString("N"), createdAt = Now, heartAt = Now };
			u.name = "Guest" + u.userId;
			u.hearts = HeartMax;
			u.freeCoin = StartInt("start_coin", 0); u.freeRuby = StartInt("start_ruby", 0);
			foreach (var it in ItemCodes()) u.items[it] = StartInt("start_item", 0);
			users.Add(u);
			// For trying the lobby by hand: GAME_SERVER_CLEARED=n gives new users the prologue done and the first n stages of
			// episode 1 cleared (1 star).
			int cleared = int.TryParse(Environment.GetEnvironmentVariable("GAME_SERVER_CLEARED"), out int n) ? Math.Min(n, StagesPerEpisode) : 0;
			for (int s = 1; s <= cleared; s++) u.stages[s] = new[] { 0, 1 };
			u.maxStage = Math.Min(cleared + 1, StagesPerEpisode);
			if (cleared > 0) h_prologend(u, null);
			foreach (var m in data.Rows("Server.db", "SELECT * FROM welcome_mail"))
				Mail(u, 1, Int(m, "attachtype"), Text(m, "attachcode"), Int(m, "attachcount"), Text(m, "messagekey"));
			return u;
		}

		void Issue(User u)
		{
			u.token = Guid.NewGuid().ToString("N");
			if (u.hmacKey == null) { var key = new byte[32]; rnd.NextBytes(key); u.hmacKey = Convert.ToBase64String(key); }
		}

		object h_guestlogin(User _, JObject d)
		{
			var q = d.ToObject<ToS_guestlogin>();
			User u = string.IsNullOrEmpty(q.mid) ? null : users.FirstOrDefault(x => x.mid == q.mid && x.snsId == null);
			if (u == null) { u = NewUser(); if (!string.IsNullOrEmpty(q.mid)) u.mid = q.mid; Console.WriteLine("new user " + u.userId + " (guest); users: " + users.Count); }
			else Console.WriteLine("user " + u.userId + " (guest) logs in again; users: " + users.Count);
			Issue(u);
			return new ToC_guestlogin { userId = u.userId, accessToken = u.token, gameId = u.gameId, mid = u.mid, hmacKey = u.hmacKey, prologFlag = u.prologFlag };
		}

		object h_login(User _, JObject d)
		{
			var q = d.ToObject<ToS_login>();
			if (string.IsNullOrEmpty(q.snsId)) throw new Refuse(20005, "no sns id");
			User sns = users.FirstOrDefault(x => x.snsId == q.snsId);
			User guest = q.guestInfo == null ? null : users.FirstOrDefault(x => x.userId == q.guestInfo.userId && x.snsId == null);
			SnsRegReward reg = null;
			User u;
			if (guest != null && (sns == null || q.guestInfo.trType == 0))
			{
				if (sns != null) sns.snsId = null;       // the guest's progress goes on under this sns id
				u = guest; u.snsId = q.snsId; u.userType = q.userType;
				int n = StartInt("facebookloginrwd", 0);
				if (n > 0) { u.freeRuby += n; reg = new SnsRegReward { rewardType = "RUBY", rewardCode = "RUBY", rewardCount = n }; }
			}
			else if (sns != null) u = sns;
			else { u = NewUser(); u.snsId = q.snsId; u.userType = q.userType; Console.WriteLine("new user " + u.userId + " (sns " + q.snsId + "); users: " + users.Count); }
			if (u.name.StartsWith("Guest")) u.name = "FB" + q.snsId;
			Issue(u);
			return new ToC_login { userId = u.userId, accessToken = u.token, gameId = u.gameId, mid = u.mid, hmacKey = u.hmacKey, prologFlag = u.prologFlag, isFlistExpired = 0, snsRegReward = reg };
		}

		object h_friendlist(User u, JObject d)
		{
			var q = d.ToObject<ToS_friendlist>();
			foreach (var f in q.friends ?? new List<SNSFriendInfo>())
			{
				if (string.IsNullOrEmpty(f.snsId)) continue;
				var o = users.FirstOrDefault(x => x.snsId == f.snsId);
				if (o == null) { o = NewUser(); o.snsId = f.snsId; o.userType = f.userType; o.name = "FB" + f.snsId; SnsFriend(o); }
				if (o == u) continue;
				u.friends.Add(o.userId); o.friends.Add(u.userId);
			}
			return new ToC_friendlist();
		}

		// A Facebook friend the server holds progress for (sns_user): name, stages cleared with their stars, character.
		void SnsFriend(User o)
		{
			var r = data.Rows("Server.db", "SELECT * FROM sns_user WHERE snsid = $1", o.snsId).FirstOrDefault();
			if (r == null) return;
			o.name = Text(r, "name"); o.maxStage = Int(r, "maxstage"); o.maxEpisode = (o.maxStage - 1) / StagesPerEpisode + 1; o.curChar = Text(r, "charcode");
			for (int s = 1; s < o.maxStage; s++) o.stages[s] = new[] { 1000 * s, 1 + (s + Int(r, "maxstage")) % 3 };
		}

		object h_snsusercheck(User u, JObject d)
		{
			var q = d.ToObject<ToS_snsusercheck>();
			var o = users.FirstOrDefault(x => x.snsId == q.snsId && !string.IsNullOrEmpty(q.snsId));
			return new ToC_snsusercheck { existFlag = o != null ? 1 : 0, maxEpisode = o?.maxEpisode ?? u.maxEpisode, maxStage = o?.maxStage ?? u.maxStage };
		}

		object h_heartbeat(User u, JObject d) => new ToC_heartbeat();

		object h_prologend(User u, JObject d)
		{
			CharacterData got = null;
			if (u.prologFlag == 0)
			{
				u.prologFlag = 1;
				var first = Chars().Where(c => Int(c, "active") == 1).OrderBy(c => Int(c, "tier")).Select(c => (string)c["charcode"]).FirstOrDefault();
				if (first != null) got = GiveChar(u, first);
			}
			return new ToC_prologend { myBuddy = got ?? MyBuddy(u) };
		}

		// ---- lobby ----
		int Stars(User u, int stage) => u.stages.TryGetValue(stage, out var s) ? s[1] : 0;

		List<StageFriendData> FriendsAt(User u, Func<User, bool> where) =>
			users.Where(o => u.friends.Contains(o.userId) && where(o)).Select(o => new StageFriendData { userId = o.userId, userType = o.userType, snsId = o.snsId, curCharCode = o.curChar }).ToList();

		object h_lounge(User u, JObject d)
		{
			var q = d.ToObject<ToS_lounge>();
			int ep = q.episode <= 0 ? u.maxEpisode : Math.Min(q.episode, EpisodeCount);   // a locked episode is shown too (ShortCutItem), with no stars
			int first = (ep - 1) * StagesPerEpisode + 1;
			var notices = Notices();
			var r = new ToC_lounge
			{
				maxStage = u.maxStage, maxEpisode = u.maxEpisode, curCharCode = u.curChar,
				chargedRuby = u.chargedRuby, freeRuby = u.freeRuby, chargedCoin = u.chargedCoin, freeCoin = u.freeCoin,
				maxEpOfGame = EpisodeCount, mapType = (ep - 1) % 4 + 1,   // the map layout (StagePosition 1-4) of this episode
				stages = Enumerable.Range(first, StagesPerEpisode).Select(s => new StageData { stage = s, star = Stars(u, s), friends = FriendsAt(u, o => o.maxStage == s) }).ToList(),
				quest = Quests(u, ep).Where(x => x.completeFlag == 1).ToList(),
				sysBannerEvents = notices.Where(n => Int(n, "popup") == 1).Select(n => Int(n, "eventid")).ToList(),
				bannerEvents = notices.Select(n => Int(n, "eventid")).ToList(), eventList = Events(u),
				epQuestRwdCount = Enumerable.Range(1, u.maxEpisode).Sum(e => Quests(u, e).Count(x => x.completeFlag == 1)),
				newCharCount = u.chars.Values.Count(c => c.newFlag == 1),
				setCompRwdConut = Sets(u).Count(s => s.rwdState == 1),
				loginEvent = Roulette().Count > 0 ? new LoginEvent { rmnTime = DayLeft, cooltime = Math.Max(0, u.rouletteNext - Now), completeFlag = RouletteFlag(u) } : null,
				stageClearEvent = ClearEvents(u),
				challengeEvent = ChallengeIds().Count > 0 ? new ChallengeEvent { rank = ChallengeRank(u).rank, rmnTime = WeekLeft } : null,
				mailCount = u.mail.Count,
				specialGachaEvent = GachaPrice("G_RUBY_02") > 0 ? new EventSpecialGacha { rmnTime = DayLeft } : null,
				sellInfo = SellCool(u),
				mysteryBoxEvent = Box(u),
				massMessage = MassMessages(u),
				packageInfo = Packages(u),
			};
			var next = Sets(u).Where(s => s.rwdState == 2).OrderBy(s => s.rmnTime).FirstOrDefault();
			if (next != null) { r.setId = next.setId; r.setRmnTime = next.rmnTime; }
			return r;
		}

		object h_episodemap(User u, JObject d) => new ToC_episodemap
		{
			episodes = Enumerable.Range(1, EpisodeCount).Select(e => new EpisodeData
			{
				episode = e, star = Enumerable.Range((e - 1) * StagesPerEpisode + 1, StagesPerEpisode).Sum(s => Stars(u, s)),
				friends = FriendsAt(u, o => o.maxEpisode == e),
			}).ToList()
		};

		object h_episodeopen(User u, JObject d)
		{
			int last = u.maxEpisode * StagesPerEpisode;
			bool ruby = d.ToObject<ToS_episodeopen>().rubyOpenFlag == 1;   // 10 rubies in place of the finale's star
			if (!ruby && Stars(u, last) <= 0) throw new Refuse(30006, "the episode's last stage is not cleared");
			if (u.maxEpisode >= EpisodeCount) throw new Refuse(30007, "no further episode");
			if (ruby && !u.SpendRuby(10)) throw new Refuse(30010, "not enough rubies");
			u.maxEpisode++; u.maxStage = last + 1;
			return new ToC_episodeopen { maxEpisode = u.maxEpisode, maxStage = u.maxStage };
		}

		// ---- stages ----
		CharacterData MyBuddy(User u) => u.curChar != null && u.chars.TryGetValue(u.curChar, out var b) ? CharData(u, b) : null;

		List<StageRankData> Ranking(User u, Func<User, int> score)
		{
			var list = users.Where(o => o == u || u.friends.Contains(o.userId)).Select(o => (o, s: score(o))).Where(x => x.s > 0 || x.o == u)
				.OrderByDescending(x => x.s).ThenBy(x => x.o.userId).ToList();
			return list.Select((x, i) => new StageRankData { userId = x.o.userId, userName = x.o.name, userType = x.o.userType, snsId = x.o.snsId, charCode = x.o.curChar, score = x.s, rank = i + 1 }).ToList();
		}

		int BestScore(User o, int stage) => o.stages.TryGetValue(stage, out var s) ? s[0] : 0;

		List<ItemInfoPopup> ItemsPopup(User u)
		{
			var open = data.Rows("Server.db", "SELECT itemcode FROM item_unlock WHERE stage <= $1 ORDER BY rowid", u.maxStage).Select(r => Text(r, "itemcode")).ToList();
			open = open.Where(c => !c.StartsWith("IT")).Concat(open.Where(c => c.StartsWith("IT")).Take(4)).ToList();
			return ItemCodes().Select(c => new ItemInfoPopup { itemCode = c, itemAmount = u.items.TryGetValue(c, out int n) ? n : 0, useFlag = open.Contains(c) ? 1 : 0 }).ToList();
		}

		object h_stageinfo(User u, JObject d)
		{
			var q = d.ToObject<ToS_stageinfo>();
			if (q.stage < 1 || q.stage > u.maxStage) throw new Refuse(30008, "stage not open");
			return new ToC_stageinfo
			{
				score = BestScore(u, q.stage), tutorial = Tutorials(u), charMatching = 0,
				stageType = (q.stage - 1) % StagesPerEpisode == StagesPerEpisode - 1 ? "finale" : "normal",
				items = ItemsPopup(u), myBuddy = MyBuddy(u), ranking = Ranking(u, o => BestScore(o, q.stage)),
			};
		}

		List<ItemInfo> UseBoosters(User u, List<ItemInfo> boosters)
		{
			foreach (var b in boosters ?? new List<ItemInfo>())
			{
				if (b.itemAmount <= 0) continue;
				int have = u.items.TryGetValue(b.itemCode, out int n) ? n : 0;
				if (have < b.itemAmount) throw new Refuse(30009, "not enough " + b.itemCode);
				u.items[b.itemCode] = have - b.itemAmount;
			}
			return u.items.Where(i => i.Key.StartsWith("BS")).Select(i => new ItemInfo { itemCode = i.Key, itemAmount = i.Value }).ToList();
		}

		object h_stagestart(User u, JObject d)
		{
			var q = d.ToObject<ToS_stagestart>();
			if (q.stage < 1 || q.stage > u.maxStage) throw new Refuse(30008, "stage not open");
			UseHeart(u);
			var left = UseBoosters(u, q.boosters);
			return new ToC_stagestart { skillFailCount = 0, inMysteryBoxEvent = Box(u) != null ? 1 : 0, chargedCoin = u.chargedCoin, freeCoin = u.freeCoin, boosters = left };
		}

		void UseItem(User u, ItemInfo it)
		{
			if (it == null || string.IsNullOrEmpty(it.itemCode)) return;
			int have = u.items.TryGetValue(it.itemCode, out int n) ? n : 0;
			if (have < it.itemAmount) throw new Refuse(30009, "not enough " + it.itemCode);
			u.items[it.itemCode] = have - it.itemAmount;
		}

		object h_stageproc(User u, JObject d) { UseItem(u, d.ToObject<ToS_stageproc>().item); return new ToC_stageproc(); }

		object h_stagecontinue(User u, JObject d)
		{
			int price = StartInt("continue_ruby", 5);
			if (!u.SpendRuby(price)) throw new Refuse(30010, "not enough rubies");
			return new ToC_stagecontinue();
		}

		object h_stageranking(User u, JObject d)
		{
			var q = d.ToObject<ToS_stageranking>();
			return new ToC_stageranking { ranking = Ranking(u, o => BestScore(o, q.stage)) };
		}

		object h_stageresult(User u, JObject d)
		{
			var q = d.ToObject<ToS_stageresult>();
			var r = new ToC_stageresult { score = q.score };
			foreach (var t in q.tutorial ?? new List<int>())
				if (u.tutorialsDone.Add(t))
					foreach (var tr in data.Rows("TutorialData.db", "SELECT * FROM tutorials WHERE tutornumber = $1 AND rewardcount > 0", t))
						Grant(u, Text(tr, "rewardtype"), Text(tr, "rewardcode"), Int(tr, "rewardcount"));
			if (q.acqCoin > 0) u.freeCoin += q.acqCoin;
			if (q.acqHeart > 0) AddHearts(u, q.acqHeart);
			if (q.missionFlag == 1 && q.stopFlag != 1 && q.stage >= 1 && q.stage <= u.maxStage)
			{
				int star = StarsFor(q.episode, q.stage, q.score);
				bool firstClear = Stars(u, q.stage) == 0;
				var s = u.stages.TryGetValue(q.stage, out var old) ? old : (u.stages[q.stage] = new int[2]);
				s[0] = Math.Max(s[0], q.score); s[1] = Math.Max(s[1], star);
				r.star = star;
				bool lastOfEpisode = q.stage % StagesPerEpisode == 0;
				if (q.stage == u.maxStage && !lastOfEpisode) { u.maxStage++; r.nextStOpFlag = 1; }
				if (lastOfEpisode && firstClear) r.fstEpOpFlag = 1;
				if (q.key > 0 && Box(u) != null) u.boxKeys += q.key;
				var b = u.curChar != null && u.chars.TryGetValue(u.curChar, out var bb) ? bb : null;
				if (b != null)
				{
					r.myBuddy = CharData(u, b);
					r.myBuddy.prevExp = b.exp;
					AddExp(b, Grade(b.tier, "getexp", 10));
					var after = CharData(u, b); after.prevExp = r.myBuddy.prevExp; r.myBuddy = after;
				}
				var ev = ClearEvents(u).FirstOrDefault(e => e.stage == q.stage && e.clearFlag == 0);
				if (ev != null)
				{
					u.clearEventsDone.Add(q.stage);
					Grant(u, ev.rewardType, ev.rewardCode, ev.rewardCount);
					r.eventReward = new EventReward { eventType = "EV_STAGE_CLEAR", stage = q.stage, rewardType = ev.rewardType, rewardCode = ev.rewardCode, rewardCount = ev.rewardCount };
				}
			}
			r.chargedCoin = u.chargedCoin; r.freeCoin = u.freeCoin;
			r.ranking = Ranking(u, o => BestScore(o, q.stage));
			return r;
		}

		object h_openallstage(User u, JObject d)
		{
			int star = Math.Clamp(d.ToObject<ToS_openallstage>().star, 1, 3), last = EpisodeCount * StagesPerEpisode;
			for (int s = 1; s <= last; s++) { var v = u.stages.TryGetValue(s, out var o) ? o : (u.stages[s] = new int[2]); v[1] = Math.Max(v[1], star); }
			u.maxEpisode = EpisodeCount; u.maxStage = last;
			return new ToC_openallstage();
		}

		// ---- quests ----
		/// <summary>The episode's quests: goals and rewards from the server's quest table, the stage from episode_quest.value2.</summary>
		List<QuestData> Quests(User u, int ep)
		{
			var list = new List<QuestData>();
			foreach (var row in data.Rows("Server.db", "SELECT * FROM quest WHERE questid / 100 = $1 ORDER BY questid", ep))
			{
				int id = Int(row, "questid"), max = Math.Max(1, Int(row, "maxvalue"));
				string type = Text(row, "questtype");
				int v2 = data.Rows("QuestData.db", "SELECT value2 FROM episode_quest WHERE questid = $1", id).Select(r => Int(r, "value2")).FirstOrDefault();
				int first = (ep - 1) * StagesPerEpisode + 1;
				var range = Enumerable.Range(first, StagesPerEpisode);
				int cur = type == "CLEARSTAGE_NUM" ? (Stars(u, v2) > 0 ? max : 0)
					: type != null && type.Contains("STAR") ? range.Sum(s => Stars(u, s)) : range.Count(s => Stars(u, s) > 0);
				list.Add(new QuestData
				{
					questId = id, questType = type, curValue = Math.Min(cur, max), maxValue = max,
					completeFlag = u.questsDone.Contains(id) ? 3 : cur >= max ? 1 : 0,
					rewardType = Text(row, "rewardtype"), rewardCode = Text(row, "rewardcode"), rewardCount = Int(row, "rewardcount"),
				});
			}
			return list;
		}

		const int EpisodeQuestBase = 900000;

		QuestData QuestState(User u, int ep)
		{
			var qs = Quests(u, ep);
			int id = EpisodeQuestBase + ep;
			int flag = u.questsDone.Contains(id) ? 3 : qs.Count > 0 && qs.All(x => x.completeFlag == 3) ? 1 : 0;
			return new QuestData { questId = id, questType = "EPISODE", completeFlag = flag, rewardType = "RUBY", rewardCode = "RUBY", rewardCount = StartInt("episode_quest_ruby", 10), curValue = qs.Count(x => x.completeFlag == 3), maxValue = qs.Count };
		}

		object h_episodequest(User u, JObject d)
		{
			int ep = d.ToObject<ToS_episodequest>().episode;
			return new ToC_episodequest { quest = Quests(u, ep), questState = QuestState(u, ep) };
		}

		object h_episodequestreward(User u, JObject d)
		{
			int id = d.ToObject<ToS_episodequestreward>().questId;
			QuestData q = id > EpisodeQuestBase ? QuestState(u, id - EpisodeQuestBase)
				: Enumerable.Range(1, u.maxEpisode).SelectMany(e => Quests(u, e)).FirstOrDefault(x => x.questId == id);
			if (q == null || q.completeFlag != 1) throw new Refuse(30011, "quest not complete");
			u.questsDone.Add(id);
			Grant(u, q.rewardType, q.rewardCode, q.rewardCount);
			q.completeFlag = 3;
			return new ToC_episodequestreward { reward = q };
		}
	}
}
