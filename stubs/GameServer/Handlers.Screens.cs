// Stand-in for the game server's handlers for mail, shop, gacha, characters, friends, events and the challenge.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public sealed partial class Game
	{
		// ---- master-data helpers ----
		static int Int(Dictionary<string, object> row, string col) => row.TryGetValue(col, out var v) && v != null && int.TryParse(Convert.ToString(v), out int n) ? n : 0;
		static string Text(Dictionary<string, object> row, string col) => row.TryGetValue(col, out var v) && v != null ? Convert.ToString(v) : null;
		List<Dictionary<string, object>> Chars() => data.Rows("CharData.db", "SELECT * FROM char_info_data");
		Dictionary<string, object> CharRow(string code) => data.Rows("CharData.db", "SELECT * FROM char_info_data WHERE charcode = $1", code).FirstOrDefault();
		int Grade(int tier, string col, int dflt) { var r = data.Rows("CharData.db", "SELECT * FROM grade_data WHERE type = $1", tier).FirstOrDefault(); return r != null && r.ContainsKey(col) ? Int(r, col) : dflt; }
		List<int> ExpSteps(int tier) => data.Rows("CharData.db", "SELECT * FROM exp_data ORDER BY lvl").Select(r => Int(r, "TIER" + tier)).ToList();
		Dictionary<string, object> Sell(string code) => data.Rows("PlayData.db", "SELECT * FROM sell_data WHERE productcode = $1", code).FirstOrDefault();
		int GachaPrice(string code) => data.Rows("GachaData.db", "SELECT sellcount FROM gacha_price_data WHERE gachacode = $1", code).Select(r => Int(r, "sellcount")).FirstOrDefault();
		string GachaSellType(string code) => data.Rows("GachaData.db", "SELECT selltype FROM gacha_price_data WHERE gachacode = $1", code).Select(r => Text(r, "selltype")).FirstOrDefault();

		List<string> ItemCodes()
		{
			var codes = data.Rows("PlayData.db", "SELECT DISTINCT producttype FROM sell_data").Select(r => Text(r, "producttype"))
				.Where(c => c != null && (c.StartsWith("IT_") || c.StartsWith("BS_"))).ToList();
			return codes;
		}

		List<int> Tutorials(User u) => data.Rows("TutorialData.db", "SELECT tutornumber FROM tutorials ORDER BY tutornumber").Select(r => Int(r, "tutornumber")).Where(t => !u.tutorialsDone.Contains(t)).ToList();

		static int DayLeft => (int)(86400 - Now % 86400);
		static int WeekLeft => (int)(7 * 86400 - (Now + 3 * 86400) % (7 * 86400));

		T Pick<T>(List<T> rows, Func<T, int> weight)
		{
			int total = rows.Sum(r => Math.Max(0, weight(r)));
			if (rows.Count == 0) return default;
			if (total <= 0) return rows[rnd.Next(rows.Count)];
			int x = rnd.Next(total);
			foreach (var r in rows) { x -= Math.Max(0, weight(r)); if (x < 0) return r; }
			return rows[rows.Count - 1];
		}

		// ---- characters ----
		int LevelOf(int exp, int tier)
		{
			int cur = 0, lvl = 0;
			foreach (int step in ExpSteps(tier)) { lvl++; if (cur + step > exp) return lvl; cur += step; }
			return Math.Max(1, lvl);
		}
		int MaxLv(Buddy b) => Grade(b.tier, "lmtlvl", 10) + Grade(b.tier, "maxlvrise", 5) * b.breakCount;
		int MinExp(int level, int tier) => ExpSteps(tier).Take(Math.Max(0, level - 1)).Sum();
		void AddExp(Buddy b, int n) => b.exp = Math.Min(b.exp + n, MinExp(MaxLv(b) + 1, b.tier));   // exp stops where the cap is passed (shown full, waiting for a break)

		CharacterData CharData(User u, Buddy b)
		{
			var row = CharRow(b.code);
			string set = row == null ? null : Text(row, "setid");
			return new CharacterData
			{
				charCode = b.code, tierNo = b.tier, exp = b.exp, prevExp = b.exp, level = Math.Min(LevelOf(b.exp, b.tier), MaxLv(b)), breakCount = b.breakCount, newFlag = b.newFlag, acqTime = b.acqTime,
				setId = set, setQty = set == null ? 0 : u.chars.Keys.Count(c => Text(CharRow(c) ?? new Dictionary<string, object>(), "setid") == set),
			};
		}

		/// <summary>Gives a character: a new one ("Get"), else a limit break, else exp, else coins (the gacha's duplicate rules).</summary>
		CharacterData GiveChar(User u, string code)
		{
			var row = CharRow(code);
			if (!u.chars.TryGetValue(code, out var b))
			{
				b = u.chars[code] = new Buddy { code = code, tier = row == null ? 1 : Math.Max(1, Int(row, "tier")), acqTime = Now };
				if (u.curChar == null) u.curChar = code;
				var c = CharData(u, b); c.action = "Get"; return c;
			}
			var d = CharData(u, b);
			int before = b.exp;
			if (b.breakCount < Grade(b.tier, "limitcount", 0)) { b.breakCount++; AddExp(b, Grade(b.tier, "getexp", 10)); d = CharData(u, b); d.prevExp = before; d.newBreakFlag = 1; d.action = "Break"; }   // the break view goes on to the exp view (PopupGacha.Clicked_BreakOk)
			else if (LevelOf(b.exp, b.tier) <= MaxLv(b)) { AddExp(b, Grade(b.tier, "getexp", 10)); d = CharData(u, b); d.prevExp = before; d.action = "Exp"; }
			else { int coin = Grade(b.tier, "getcoin", 100); u.freeCoin += coin; d.newCoin = coin; d.action = "Coin"; }
			d.newFlag = 0;
			return d;
		}

		// ---- rewards ----
		static readonly Dictionary<string, int> InfHeart = new Dictionary<string, int> { ["HEART_30M"] = 1800, ["HEART_1H"] = 3600, ["HEART_2H"] = 7200, ["HEART_3H"] = 10800, ["HEART_6H"] = 21600 };

		/// <summary>Grants a reward named by type and/or code; returns the character data for a character.</summary>
		CharacterData Grant(User u, string type, string code, int n)
		{
			string t = (type ?? code ?? "").ToUpperInvariant(), c = code ?? type ?? "";
			if (InfHeart.ContainsKey(c) || t == "HEARTFREE" || t == "HEART_FREE") { u.infHeartUntil = Math.Max(u.infHeartUntil, Now) + (InfHeart.TryGetValue(c, out int s) ? s : 3600) * Math.Max(1, n); return null; }
			if (t == "RUBY") u.freeRuby += n;
			else if (t == "COIN") u.freeCoin += n;
			else if (t == "HEART") AddHearts(u, n);
			else if (t.StartsWith("TICKET")) { if (c.EndsWith("CG")) u.coinGachaTicket += n; else u.gachaTicket += n; }
			else if (t == "ITEM" || t == "BOOST" || c.StartsWith("IT_") || c.StartsWith("BS_")) u.items[c] = (u.items.TryGetValue(c, out int h) ? h : 0) + n;
			else if (t == "CHAR" || CharRow(c) != null) return GiveChar(u, c);
			return null;
		}

		// ---- mail ----
		static readonly string[] AttachNames = { "NONE", "RUBY", "HEART", "COIN", "TICKET_RG", "ITEM", "CHAR", "HEARTFREE", "TICKET_CG" };

		Mail Mail(User to, int mailType, int attachType, string code, int count, string key, User from = null)
		{
			var m = new Mail { id = ++nextId, mailType = mailType, attachType = attachType, attachCode = code, attachCount = count, messageKey = key, message = from?.name ?? "", from = from?.userId ?? 0, snsId = from?.snsId, userName = from?.name, expires = Now + StartInt("mail_days", 7) * 86400 };
			to.mail.Add(m);
			return m;
		}

		MailBoxData MailData(Mail m) => new MailBoxData
		{
			mailId = m.id, mailType = m.mailType, attachType = m.attachType, attachCode = m.attachCode, attachCount = m.attachCount, message = m.message, messageKey = m.messageKey,
			rmnTime = (int)Math.Max(0, m.expires - Now), snsId = m.snsId, userName = m.userName,
		};

		object h_mailbox(User u, JObject d)
		{
			u.mail.RemoveAll(m => m.expires <= Now);
			return new ToC_mailbox
			{
				gift = u.mail.Select(MailData).ToList(),
				items = ItemCodes().Select(c => new ItemStateData { itemCode = c, itemAmount = u.items.TryGetValue(c, out int n) ? n : 0 }).ToList(),
			};
		}

		/// <summary>Claims one mail; returns what is left of its count. A heart request sends a heart back to the asker.</summary>
		int Claim(User u, Mail m, out CharacterData got, bool all)
		{
			got = null;
			if (m.mailType == 6)
			{
				var asker = users.FirstOrDefault(x => x.userId == m.from);
				if (asker != null) Mail(asker, 5, 2, "HEART", 1, "SCE_GIFTBOX_TL_05", u);
				u.mail.Remove(m); return 0;
			}
			if (m.attachType == 2 && !all && u.hearts >= HeartMax) throw new Refuse(30013, "hearts are full");
			if (m.attachType == 7 && u.infHeartUntil > Now && !all) throw new Refuse(30014, "unlimited hearts are running");
			string type = m.attachType < AttachNames.Length ? AttachNames[m.attachType] : "NONE";
			if (type == "TICKET_RG" || type == "TICKET_CG") type = "TICKET";
			got = Grant(u, type, m.attachCode, m.attachCount);
			u.mail.Remove(m);
			return 0;
		}

		object h_gettingmailitem(User u, JObject d)
		{
			var q = d.ToObject<ToS_gettingmailitem>();
			var m = u.mail.FirstOrDefault(x => x.id == q.mailId) ?? throw new Refuse(30015, "no such mail");
			int left = Claim(u, m, out var got, false);
			return new ToC_gettingmailitem { rmnCount = left, myBuddy = got };
		}

		object h_gettingmailall(User u, JObject d)
		{
			var r = new ToC_gettingmailall { mailbox = new List<GiftRemainCount>() };
			foreach (var m in u.mail.Where(m => new[] { 1, 2, 3, 4, 5, 8 }.Contains(m.attachType) && m.mailType != 6).ToList())
				r.mailbox.Add(new GiftRemainCount { mailId = m.id, rmnCount = Claim(u, m, out _, true) });
			r.gift = u.mail.Select(MailData).ToList();
			return r;
		}

		// ---- shop ----
		static bool Is(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

		void Pay(User u, string priceType, int price)
		{
			if (Is(priceType, "ruby") ? !u.SpendRuby(price) : Is(priceType, "coin") && !u.SpendCoin(price))
				throw new Refuse(30002, "not enough " + priceType.ToLowerInvariant());
		}

		object h_getordertoken(User u, JObject d)
		{
			string code = d.ToObject<ToS_getordertoken>().productCode;
			if (Sell(code) == null) throw new Refuse(30016, "no such product");
			string p = Guid.NewGuid().ToString("N"); u.payloads.Add(p);
			return new ToC_getordertoken { productCode = code, devPayload = p };
		}

		object h_getpackageordertoken(User u, JObject d)
		{
			string code = d.ToObject<ToS_getpackageordertoken>().productCode;
			if (Package(code) == null) throw new Refuse(30016, "no such package");
			string p = Guid.NewGuid().ToString("N"); u.payloads.Add(p);
			return new ToC_getpackageordertoken { productCode = code, devPayload = p };
		}

		void CheckReceipt(User u, JObject d)
		{
			string p = (string)d["devPayload"];
			if (string.IsNullOrEmpty((string)d["receipt"]) || p == null || !u.payloads.Remove(p)) throw new Refuse(30017, "purchase not verified");
		}

		object h_buyinggoods(User u, JObject d)
		{
			var q = d.ToObject<ToS_buyinggoods>();
			var s = Sell(q.productCode) ?? throw new Refuse(30016, "no such product");
			string type = Text(s, "producttype"), priceType = Text(s, "pricetype");
			int count = Int(s, "chargecount") + Int(s, "freecount");
			int cool = 0;
			bool cash = !Is(priceType, "ruby") && !Is(priceType, "coin");
			if (cash) CheckReceipt(u, d);
			if (Is(type, "HEART"))
			{
				if (u.infHeartUntil > Now || u.hearts + count > HeartMax) throw new Refuse(30013, "hearts are full");
				if (u.sellCoolUntil.TryGetValue(q.productCode, out long until) && until > Now) throw new Refuse(30018, "cool-down running");
			}
			Pay(u, priceType, Int(s, "price"));
			if (cash && Is(type, "RUBY")) { u.chargedRuby += Int(s, "chargecount"); u.freeRuby += Int(s, "freecount"); }
			else if (cash && Is(type, "COIN")) { u.chargedCoin += Int(s, "chargecount"); u.freeCoin += Int(s, "freecount"); }
			else Grant(u, type, type, count);
			if (Is(type, "HEART") && Is(priceType, "coin")) { cool = StartInt("heart_coin_cooltime", 3600); u.sellCoolUntil[q.productCode] = Now + cool; }
			int shown = u.items.TryGetValue(type ?? "", out int have) ? have : count;
			return new ToC_buyinggoods { product = new BT21Product { productCode = q.productCode, productType = type, count = shown, limitCooltime = cool } };
		}

		List<SellInfoCoolTime> SellCool(User u) => data.Rows("PlayData.db", "SELECT productcode FROM sell_data WHERE lower(producttype) = 'heart' AND lower(pricetype) = 'coin'")
			.Select(r => new SellInfoCoolTime { productCode = Text(r, "productcode"), limitCooltime = (int)Math.Max(0, (u.sellCoolUntil.TryGetValue(Text(r, "productcode"), out long t) ? t : 0) - Now) }).ToList();

		// ---- packages ----
		Dictionary<string, object> Package(string code) => data.Rows("PlayData.db", "SELECT * FROM package_data WHERE pg_code = $1", code).FirstOrDefault();
		static bool First(Dictionary<string, object> p) => (Text(p, "pg_group") ?? "").Contains("FIRST");
		List<Dictionary<string, object>> OpenPackages(User u) =>
			data.Rows("PlayData.db", "SELECT * FROM package_data WHERE active = 1").Where(p => !u.packagesBought.Contains(Text(p, "pg_code"))).ToList();
		long PackageLeft(User u) => Math.Max(0, u.createdAt + StartInt("package_days", 7) * 86400 - Now);

		List<PackageInfo> Packages(User u)
		{
			var list = new List<PackageInfo>();
			if (OpenPackages(u).Any(First)) list.Add(new PackageInfo { packageType = "FIRST", rmnTime = PackageLeft(u) });
			var chars = OpenPackages(u).Where(p => !First(p)).ToList();
			if (chars.Count > 0) list.Add(new PackageInfo { packageType = "CHAR", characters = chars.Select(p => Text(p, "producttype1")).ToArray(), rmnTime = PackageLeft(u) });
			return list;
		}

		List<PackageSceneInfo> PackageScene(User u, bool first) => OpenPackages(u).Where(p => first == First(p))
			.Select(p => new PackageSceneInfo { code = Text(p, "pg_code"), group = Text(p, "pg_group"), imgUrl = "", rmnTime = PackageLeft(u) }).ToList();

		object h_packagescene(User u, JObject d) => new ToC_packagescene { packageInfo = PackageScene(u, Is(d.ToObject<ToS_packagescene>().packageType, "FIRST")) };

		object h_buyingpackage(User u, JObject d)
		{
			string code = d.ToObject<ToS_buyingpackage>().productCode;
			var p = Package(code) ?? throw new Refuse(30016, "no such package");
			if (u.packagesBought.Contains(code)) throw new Refuse(30019, "package already bought");
			CheckReceipt(u, d);
			u.packagesBought.Add(code);
			var parts = new List<BT21Product>();
			for (int i = 1; i <= 3; i++)
			{
				string t = Text(p, "producttype" + i); int n = Int(p, "chargecount" + i);
				if (string.IsNullOrEmpty(t)) continue;
				if (Is(t, "RUBY")) u.chargedRuby += n; else Grant(u, t, t, n);
				parts.Add(new BT21Product { productCode = code, productType = t, count = n });
			}
			return new ToC_buyingpackage { components = parts, packageInfo = PackageScene(u, First(p)) };
		}

		// ---- gacha ----
		object h_gettinggacha(User u, JObject d)
		{
			int type = d.ToObject<ToS_gettinggacha>().purchaseType;
			string code = type == 1 ? "G_RUBY_02" : type >= 3 ? "G_COIN_01" : "G_RUBY_01";
			if (type == 2) { if (u.gachaTicket <= 0) throw new Refuse(30020, "no gacha ticket"); u.gachaTicket--; }
			else if (type == 4) { if (u.coinGachaTicket <= 0) throw new Refuse(30020, "no gacha ticket"); u.coinGachaTicket--; }
			else Pay(u, GachaSellType(code) ?? (type == 3 ? "coin" : "ruby"), GachaPrice(code));
			string got = DrawChar(code);
			if (got == null) throw new Refuse(30021, "the gacha has no characters");
			return new ToC_gettinggacha { myBuddy = new List<CharacterData> { GiveChar(u, got) } };
		}

		/// <summary>Weighted pick of the result type among the gacha's gacha_info_data rows, then a character of that type.</summary>
		string DrawChar(string code)
		{
			var info = data.Rows("GachaData.db", "SELECT * FROM gacha_info_data WHERE gachacode = $1", code);
			string rtype = Text(Pick(info, r => Int(r, "constant")) ?? new Dictionary<string, object>(), "resulttype");
			var box = data.Rows("GachaData.db", "SELECT * FROM random_box_data WHERE gachacode = $1 AND resulttype = $2", code, rtype ?? "");
			var b = Pick(box, r => Int(r, "constant"));
			if (b != null && CharRow(Text(b, "resultcode")) != null) return Text(b, "resultcode");
			string digits = new string((rtype ?? "").Where(char.IsDigit).ToArray());
			var pool = Chars().Where(c => Int(c, "active") == 1 && Int(c, "gacha") == 1 && (digits == "" || Int(c, "tier").ToString() == digits)).ToList();
			if (pool.Count == 0) pool = Chars().Where(c => Int(c, "active") == 1 && Int(c, "gacha") == 1).ToList();
			return pool.Count == 0 ? null : Text(pool[rnd.Next(pool.Count)], "charcode");
		}

		// ---- my characters and sets ----
		List<CollectionData> Sets(User u)
		{
			var list = new List<CollectionData>();
			foreach (var s in data.Rows("CharData.db", "SELECT * FROM set_effect_data WHERE active = 1"))
			{
				string id = Text(s, "setid");
				var members = Chars().Where(c => Text(c, "setid") == id).Select(c => Text(c, "charcode")).ToList();
				bool full = members.Count > 0 && members.All(u.chars.ContainsKey);
				int interval = StartInt("set_reward_interval", 86400);
				long left = u.setRewardAt.TryGetValue(id, out long t) ? Math.Max(0, t + interval - Now) : 0;
				list.Add(new CollectionData   // rwdState: 0 set not complete, 1 reward ready, 2 claimed, next one in rmnTime
				{
					setId = id, tierNo = Int(s, "tier"), characters = members.Where(u.chars.ContainsKey).ToList(), rwdState = !full ? 0 : left > 0 ? 2 : 1, rwdInterval = interval, rwdCount = Math.Max(1, Math.Max(Int(s, "seteffectvalue_1"), Int(s, "seteffectvalue_2"))),
					skillCode = Text(s, "skillcode"), rmnTime = (int)left, updTime = Now,
				});
			}
			return list;
		}

		object h_mybuddyscene(User u, JObject d)
		{
			var r = new ToC_mybuddyscene { myBuddy = u.chars.Values.Select(b => CharData(u, b)).ToList(), collection = Sets(u) };
			foreach (var b in u.chars.Values) b.newFlag = 0;
			return r;
		}

		object h_buddyinuse(User u, JObject d)
		{
			string code = d.ToObject<ToS_buddyinuse>().charCode;
			if (code == null || !u.chars.ContainsKey(code)) throw new Refuse(30022, "character not owned");
			u.curChar = code;
			return new ToC_buddyinuse { myBuddy = CharData(u, u.chars[code]) };
		}

		object h_limitbreakwithcoin(User u, JObject d)
		{
			string code = d.ToObject<ToS_limitbreakwithcoin>().charCode;
			if (code == null || !u.chars.TryGetValue(code, out var b)) throw new Refuse(30022, "character not owned");
			if (b.breakCount >= Grade(b.tier, "limitcount", 0)) throw new Refuse(30003, "no further limit break");
			if (!u.SpendCoin(Grade(b.tier, "maxlvcoin_" + (b.breakCount + 1), 0))) throw new Refuse(30002, "not enough coin");
			b.breakCount++;
			return new ToC_limitbreakwithcoin { myBuddy = CharData(u, b) };
		}

		object h_buddysetreward(User u, JObject d)
		{
			var want = d.ToObject<ToS_buddysetreward>().sets ?? new List<string>();
			var r = new ToC_buddysetreward { sets = new List<CollectionData>() };
			foreach (var s in Sets(u).Where(s => want.Contains(s.setId)))
			{
				if (s.rwdState != 1) throw new Refuse(30023, "set reward not ready");
				string sc = s.skillCode ?? "";
				Grant(u, null, sc.Length > 8 ? sc.Substring(8) : "", s.rwdCount);   // the reward code follows eight characters (CollectionItem)
				u.setRewardAt[s.setId] = Now;
				s.rwdState = 2; s.rmnTime = s.rwdInterval;
				r.sets.Add(s);
			}
			return r;
		}

		// ---- friends ----
		int TotalStars(User o) => o.stages.Values.Sum(s => s[1]);
		int HeartCoolSecs => StartInt("friend_heart_cooltime", 3600);

		RankFriendData Rank(User u, User o)
		{
			var r = new RankFriendData { userId = o.userId, userName = o.name, userType = o.userType, snsId = o.snsId, charCode = o.curChar, maxStage = o.maxStage, star = TotalStars(o), updtime = Now };
			if (o == u) return r;
			long sent = u.heartSent.TryGetValue(o.userId, out long t) ? t : 0, asked = u.heartAsked.TryGetValue(o.userId, out long a) ? a : 0;
			r.cooltime = (int)Math.Max(0, sent + HeartCoolSecs - Now); r.reqCooltime = (int)Math.Max(0, asked + HeartCoolSecs - Now);
			r.heartFlag = r.cooltime > 0 ? 2 : 1;
			return r;
		}

		object h_friendranking(User u, JObject d) => new ToC_friendranking
		{
			me = Rank(u, u),
			friends = users.Where(o => o == u || u.friends.Contains(o.userId)).OrderByDescending(o => o.maxStage).ThenByDescending(TotalStars).Select(o => Rank(u, o)).ToList(),
		};

		User Friend(User u, long id) => users.FirstOrDefault(o => o.userId == id && u.friends.Contains(id)) ?? throw new Refuse(30024, "not a friend");

		object h_sendingheart(User u, JObject d)
		{
			var f = Friend(u, d.ToObject<ToS_sendingheart>().friendId);
			if (Rank(u, f).cooltime > 0) throw new Refuse(30018, "cool-down running");
			u.heartSent[f.userId] = Now;
			Mail(f, 5, 2, "HEART", 1, "SCE_GIFTBOX_TL_05", u);
			return new ToC_sendingheart { friend = Rank(u, f) };
		}

		object h_requestingheart(User u, JObject d)
		{
			var f = Friend(u, d.ToObject<ToS_requestingheart>().friendId);
			if (Rank(u, f).reqCooltime > 0) throw new Refuse(30018, "cool-down running");
			u.heartAsked[f.userId] = Now;
			Mail(f, 6, 0, "", 0, "SCE_GIFTBOX_TL_06", u);
			return new ToC_requestingheart { friend = Rank(u, f) };
		}

		// ---- roulette ----
		List<Dictionary<string, object>> Roulette() => data.Rows("Server.db", "SELECT * FROM reward_box WHERE gachacode = 'ROULETTE' ORDER BY rowid");
		List<Roulette> RouletteList() => Roulette().Select(r => new Roulette { resultCode = Text(r, "resultcode"), resultCount = Int(r, "resultcount"), icon = Text(r, "icon") }).ToList();
		int RouletteMax => StartInt("roulette_max", 5);
		// completeFlag: 1 = progress full, bonus to claim (the button's badge); 2 = bonus claimed (PopupSpinEvent.setupEventReward).
		int RouletteFlag(User u) => u.rouletteRewarded == 1 ? 2 : u.rouletteCount >= RouletteMax ? 1 : 0;
		EventProc RouletteProc(User u) => new EventProc { procCount = Math.Min(u.rouletteCount, RouletteMax), max = RouletteMax, rewardType = "TICKET_RG", rewardCount = 1, completeFlag = RouletteFlag(u) };
		long RouletteCool(User u) => Math.Max(0, u.rouletteNext - Now);

		object h_logineventscene(User u, JObject d) => new ToC_logineventscene { cooltime = RouletteCool(u), rmnTime = DayLeft, roulette = RouletteList(), eventProc = RouletteProc(u) };

		object h_logineventproc(User u, JObject d)
		{
			var rows = Roulette();
			if (rows.Count == 0) throw new Refuse(30025, "no roulette event");
			if (RouletteCool(u) > 0) throw new Refuse(30018, "cool-down running");
			var hit = Pick(rows, r => Int(r, "constant"));
			// The prize goes to the mailbox (MT_EVENT): the client's gift popup offers to open it.
			Mail(u, 7, Array.IndexOf(AttachNames, Text(hit, "resulttype") switch { "TICKET" => "TICKET_RG", "BOOST" => "ITEM", var t => t }), Text(hit, "resultcode"), Int(hit, "resultcount"), "SCE_GIFTBOX_TL_12");
			u.rouletteCount++; u.rouletteNext = Now + StartInt("roulette_cooltime", 3600);
			return new ToC_logineventproc { cooltime = RouletteCool(u), rmnTime = DayLeft, resultOfRoulette = rows.IndexOf(hit), eventProc = RouletteProc(u) };
		}

		object h_logineventreward(User u, JObject d)
		{
			if (u.rouletteCount < RouletteMax || u.rouletteRewarded == 1) throw new Refuse(30026, "roulette reward not ready");
			u.rouletteRewarded = 1;
			Grant(u, "TICKET", "TICKET_RG", 1);
			return new ToC_logineventreward { cooltime = RouletteCool(u), rmnTime = DayLeft, eventProc = RouletteProc(u) };
		}

		// ---- mystery box ----
		MysteryBoxEvent Box(User u)
		{
			if (GachaPrice("G_BTBOX_01") <= 0) return null;
			if (u.boxUntil <= Now) { u.boxGrade = 0; u.boxKeys = 0; u.boxUntil = Now + DayLeft; }
			return new MysteryBoxEvent { boxGrade = u.boxGrade, key = u.boxKeys, rmnTime = u.boxUntil - Now };
		}

		object h_btboxreward(User u, JObject d)
		{
			if (Box(u) == null) throw new Refuse(30025, "no mystery box event");
			if (u.boxGrade >= 5) throw new Refuse(30027, "all boxes opened");
			string code = "G_BTBOX_0" + (u.boxGrade + 1);
			int need = GachaPrice(code);
			if (u.boxKeys < need) throw new Refuse(30028, "not enough keys");
			var rows = data.Rows("GachaData.db", "SELECT * FROM random_box_data WHERE gachacode = $1", code);
			if (rows.Count == 0) rows = data.Rows("Server.db", "SELECT * FROM reward_box WHERE gachacode = $1", code);
			var hit = Pick(rows, r => Int(r, "constant"));
			u.boxKeys -= need; u.boxGrade++;
			BTBoxReward reward = null;
			if (hit != null)
			{
				Grant(u, Text(hit, "resulttype"), Text(hit, "resultcode"), Int(hit, "resultcount"));
				reward = new BTBoxReward { gachaCode = code, resultType = Text(hit, "resulttype"), resultCode = Text(hit, "resultcode"), resultCount = Int(hit, "resultcount") };
			}
			return new ToC_btboxreward { box = Box(u), reward = reward };
		}

		// ---- stage-clear events ----
		List<EventStageClearData> ClearEvents(User u)
		{
			var rows = data.Rows("Server.db", "SELECT * FROM stage_clear_event ORDER BY stage");
			return rows.Select(r => new EventStageClearData { stage = Int(r, "stage"), clearFlag = u.clearEventsDone.Contains(Int(r, "stage")) ? 1 : 0, rewardType = Text(r, "rewardtype"), rewardCode = Text(r, "rewardcode"), rewardCount = Int(r, "rewardcount") }).ToList();
		}

		List<EventInfoData> Events(User u)
		{
			var list = new List<EventInfoData>();
			if (ClearEvents(u).Count > 0) list.Add(new EventInfoData { eventId = 1, eventType = "EV_STAGE_CLEAR", rmnTime = WeekLeft, imgUrl = "", imgUrl2 = "" });
			foreach (var n in Notices())
				list.Add(new EventInfoData { eventId = Int(n, "eventid"), eventType = Text(n, "eventtype"), rmnTime = DayLeft, imgUrl = dataUrl + Text(n, "imgurl"), imgUrl2 = dataUrl + Text(n, "imgurl2") });
			return list;
		}

		List<Dictionary<string, object>> Notices() => data.Rows("Server.db", "SELECT * FROM notice ORDER BY rowid");

		/// <summary>The mass messages the user has not had: sent once (the client sends nothing back), their rewards granted with them.</summary>
		List<MassMessage> MassMessages(User u)
		{
			var list = new List<MassMessage>();
			foreach (var m in data.Rows("Server.db", "SELECT * FROM mass_message ORDER BY msgid").Where(m => u.massMessagesSent.Add(Int(m, "msgid"))))
			{
				if (Int(m, "rewardcount") > 0) Grant(u, Text(m, "rewardtype"), Text(m, "rewardcode"), Int(m, "rewardcount"));
				list.Add(new MassMessage { msgType = Text(m, "msgtype"), msgKey = Text(m, "msgkey"), msgInput = Text(m, "msginput"), rewardType = Text(m, "rewardtype") ?? "", rewardCode = Text(m, "rewardcode") ?? "", rewardCount = Int(m, "rewardcount") });
			}
			return list;
		}

		// ---- challenge ----
		List<int> ChallengeIds()
		{
			var ids = new List<int>();
			foreach (var f in data.Scan().Keys)
			{
				string b = System.IO.Path.GetFileName(f);
				if (b.StartsWith("Challenge") && b.EndsWith(".ep") && int.TryParse(b.Substring(9, b.Length - 12), out int id)) ids.Add(id);
			}
			ids.Sort();
			return ids;
		}

		int ChallengeScore(User o) => o.challengeBest.Values.Sum();

		StageRankData ChallengeRank(User u)
		{
			var all = Ranking(u, ChallengeScore);
			return all.FirstOrDefault(r => r.userId == u.userId);
		}

		object h_challengescene(User u, JObject d)
		{
			var stages = new List<ChallengeStageInfo>();
			foreach (int id in ChallengeIds())
				foreach (var l in Levels("Challenge" + id + ".ep"))
					stages.Add(new ChallengeStageInfo { eventTplId = id, stage = l.number, score = u.challengeBest.TryGetValue(id * 1000 + l.number, out int b) ? b : 0 });
			var ranking = Ranking(u, ChallengeScore).Where(r => r.score > 0).ToList();
			return new ToC_challengescene { challenge = new ChallengeInfo { stages = stages, myRank = ChallengeRank(u), ranking = ranking }, rmnTime = WeekLeft };
		}

		object h_challengepopup(User u, JObject d)
		{
			var q = d.ToObject<ToS_challengepopup>();
			return new ToC_challengepopup
			{
				eventTplId = q.eventTplId, stage = q.stage, stageType = "TIMELIMIT", timeLimit = StartInt("challenge_timelimit", 120), items = ItemsPopup(u),
				curCharCode = u.curChar, myBuddy = MyBuddy(u), score = u.challengeBest.TryGetValue(q.eventTplId * 1000 + q.stage, out int b) ? b : 0,
			};
		}

		object h_challengestart(User u, JObject d)
		{
			var q = d.ToObject<ToS_challengestart>();
			if (!ChallengeIds().Contains(q.eventTplId)) throw new Refuse(30025, "no such challenge");
			UseHeart(u);
			var left = UseBoosters(u, q.boosters);
			return new ToC_challengestart { boosters = left, chargedCoin = u.chargedCoin, freeCoin = u.freeCoin };
		}

		object h_challengeproc(User u, JObject d) { UseItem(u, d.ToObject<ToS_challengeproc>().item); return new ToC_challengeproc(); }

		object h_challengeend(User u, JObject d)
		{
			var q = d.ToObject<ToS_challengeend>();
			int key = q.eventTplId * 1000 + q.stage;
			u.challengeBest[key] = Math.Max(u.challengeBest.TryGetValue(key, out int b) ? b : 0, q.score);
			return new ToC_challengeend();
		}
	}
}
