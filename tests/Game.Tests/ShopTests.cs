using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>Shop (PopupGoods), packages (PanelUILeft, PopupFirstPackage, PopupCharPackage) and gacha (PopupGacha) with the server and store stand-ins.</summary>
public class ShopTests
{
	// A logged-in guest in a scene holding what PopupManager needs; master data and the store as the title leaves them.
	static GameServer.User Lobby()
	{
		GameHarness.NewDevice();
		if (!MasterData.instance.isLoaded)
		{
			var dbs = new Dictionary<string, Sqlite>();
			foreach (string db in DataFolder.BuildDbs())
			{
				var s = new Sqlite();
				s.OpenSqlite("URI=file:" + db);
				dbs[Path.GetFileName(db)] = s;
			}
			MasterData.instance.loadDataFromSqlite(dbs);
			foreach (var s in dbs.Values) s.CloseSqlite();
		}
		Scenes.ShopPrefabs();
		UnityHost.RegisterScene("ShopLobby", () =>
		{
			Scenes.Obj("UI Root/Camera", "Camera");
			Scenes.Obj("PopupManager", "PopupManager");
			// The lobby's left panel with its two package buttons.
			var left = (PanelUILeft)Scenes.Add(Scenes.Obj("UI Root/UICam/Panel_UILeft"), "PanelUILeft");
			foreach (var (name, method) in new[] { ("packageFirst", "onFirstPackageClick"), ("packageCharacter", "onCharacterPackageClick") })
			{
				var b = Scenes.Obj("UI Root/UICam/Panel_UILeft/" + name, "UIButton");
				b.GetComponent<UIButton>().onClick.Add(new EventDelegate(left, method));
				Scenes.Set(left, name, b);
			}
			Scenes.Activate();
		});
		GameHarness.Load("ShopLobby");
		// Unpaced frames do not wait for NetworkManager's HttpClient requests: a long timeout keeps a slow first reply from failing.
		NetworkManager.instance.timeout = 600f;
		// A new start of the app: Purchaser keeps its store connection in statics, which outlive UnityHost.Reset.
		foreach (string f in new[] { "m_StoreController", "m_StoreExtensionProvider" })
			typeof(Purchaser).GetField(f, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
		Purchaser.instance.InitializePurchasing();
		ToC_guestlogin res = null;
		NetworkManager.instance.sendPacket(new ToS_guestlogin { mid = "", osType = 3, region = "KR", language = "EN" }, r => res = (ToC_guestlogin)r);
		GameHarness.RunUntil(() => res != null);
		Assert.NotNull(res);
		GlobalDataManager.UserData.userID = res.userId;
		GlobalDataManager.UserData.accessToken = res.accessToken;
		NetworkManager.instance.hmac = System.Convert.FromBase64String(res.hmacKey);
		Scenes.ShopTopBar(PopupManager.instance.panelUITop);
		PopupManager.instance.panelUITop.SetTopUI();
		return GameHarness.Server.Game.users.First(u => u.userId == res.userId);
	}

	// The popup of that type when it is open (FindOpenPopup's GetComponent would add T to a blank popup).
	static T Open<T>() where T : Component { var p = PopupManager.instance.FindPopup<T>(); return p != null && p.gameObject.activeSelf ? p : null; }
	static void Tap(GameObject go) { Assert.True(go.activeInHierarchy, go.name + " not shown"); UICamera.Tap(go); UnityHost.Frame(); }
	// Simulated seconds, with real pauses so that the server's replies come in between frames.
	static void Settle(float s = 1f) { for (float t = 0; t < s; t += 0.1f) { UnityHost.Run(0.1f); System.Threading.Thread.Sleep(10); } }

	// The system popup's OK (after its 0.3 s close the OK callback runs).
	static void Ok() { var p = Open<PopupSystem>(); Assert.NotNull(p); Tap(p.btn_SystemOK.gameObject); Settle(); }

	[Fact]
	public void BuyCoinsWithRubiesFromTheLobbyTopBar()
	{
		GameHarness.StartToLobby();
		Scenes.ShopPrefabs();
		Scenes.ShopTopBar(PopupManager.instance.panelUITop);
		PopupManager.instance.panelUITop.SetTopUI();   // the lobby has shown the top bar already
		NetworkManager.instance.timeout = 600f;
		var u = GameHarness.Server.Game.users.Single(x => x.token == GlobalDataManager.UserData.accessToken);
		var top = PopupManager.instance.panelUITop;
		Assert.Equal(u.Ruby.ToString(), top.txt_Ruby.text);
		Assert.Equal(u.Coin.ToString("N0", System.Globalization.CultureInfo.InvariantCulture), top.txt_Coin.text);
		int ruby = u.Ruby, coin = u.Coin;
		var shop = Shop(top.obj_Coin);
		Assert.True(shop.obj_Coin.activeInHierarchy);
		var cell = Cell(shop.obj_CoinTable, 0);
		Assert.Equal("x1,000", cell.txt_ChargeValue.text);
		Assert.Equal("10", cell.txt_PriceRuby.text);
		Tap(cell.transform.Find("btn_Buy").gameObject);
		Ok();
		Settle(3f);
		Assert.Equal(ruby - 10, u.Ruby);
		Assert.Equal(coin + 1000, u.Coin);
		Assert.Equal((ruby - 10).ToString(), top.txt_Ruby.text);
		Assert.Equal((coin + 1000).ToString("N0", System.Globalization.CultureInfo.InvariantCulture), top.txt_Coin.text);
		// The second pack, by its row's path: its 50 rubies are more than the player has.
		GameHarness.Tap("obj_CoinTable/cellPrefab[2]/btn_Buy");
		Assert.Equal(MasterData.instance.getString("POP_RBREQ_STR_01"), Open<PopupSystem>().txt_BuyCashDesc.text);
	}

	static GoodsItem Cell(UITableView table, int i) => table.GetCellList()[i].GetComponent<GoodsItem>();
	static string Desc() => Open<PopupSystem>().txt_SystemDesc.labelKey;

	static PopupGoods Shop(GameObject topButton)
	{
		Tap(topButton);
		var shop = Open<PopupGoods>();
		Assert.NotNull(shop);
		return shop;
	}

	[Fact]
	public void RubiesForMoneyAreRefusedWhileTheStoreDoesNotPay()
	{
		var u = Lobby();
		var shop = Shop(PopupManager.instance.panelUITop.obj_Ruby);
		var cell = Cell(shop.obj_RubyTable, 0);
		Assert.Equal("shop_ruby_01", cell.img_Icon.spriteName);
		Assert.Equal("$0.01", cell.txt_PriceMoney.text);
		Tap(cell.transform.Find("btn_Buy").gameObject);
		Assert.Equal("POP_PURCHASE_STR_01", Desc());
		Ok();
		Settle();
		Assert.Equal("POP_PURCHASE_CANCEL", Desc());
		Assert.False(Purchaser.instance.b_Purchasing);
		Assert.Equal(10, u.Ruby);
		Assert.Equal(10, GlobalDataManager.UserData.userRuby);
		Assert.Single(u.payloads);      // the order token was issued, no receipt came back
	}

	[Fact]
	public void RubiesForMoneyAreGrantedWithTheStoreReceipt()
	{
		var u = Lobby();
		var shop = Shop(PopupManager.instance.panelUITop.obj_Ruby);
		Tap(Cell(shop.obj_RubyTable, 1).transform.Find("btn_Buy").gameObject);
		StandInStore.PayNextPurchaseForTest();
		Ok();
		Settle(3f);
		Assert.Equal(10 + 60, u.Ruby);
		Assert.Empty(u.payloads);
		Assert.Equal("70", PopupManager.instance.panelUITop.txt_Ruby.text);
	}

	[Fact]
	public void CoinsWithTooFewRubiesOpenTheRubyTab()
	{
		var u = Lobby();
		var shop = Shop(PopupManager.instance.panelUITop.obj_Coin);
		Tap(Cell(shop.obj_CoinTable, 1).transform.Find("btn_Buy").gameObject);   // 50 rubies, 10 owned
		var p = Open<PopupSystem>();
		Assert.True(p.obj_BuyNoCash.activeSelf);
		Assert.Equal("POP_RBREQ_STR_01", p.txt_BuyCashDesc.labelKey);
		Tap(p.btn_BuyCashOK.gameObject);
		Settle();
		Assert.True(shop.obj_Ruby.activeSelf);
		Assert.False(shop.obj_Coin.activeSelf);
		Assert.Equal(4, shop.obj_RubyTable.loadCount);
		// The top bar's badge refresh fills the shared goods list with coin rows; the ruby rows stay ruby rows when redrawn.
		PopupManager.instance.panelUITop.SetTopUI();
		shop.obj_RubyTable.UpdateCellItemAtRange(0, 4);
		Assert.Equal("shop_ruby_04", Cell(shop.obj_RubyTable, 3).img_Icon.spriteName);
		Assert.Equal(10, u.Ruby);
		Assert.Equal(1000, u.Coin);
	}

	[Fact]
	public void HeartsAreRefusedWhenFull()
	{
		var u = Lobby();
		var shop = Shop(PopupManager.instance.panelUITop.obj_Heart);
		Assert.True(shop.obj_Heart.activeSelf);
		Tap(shop.obj_HeartContent.transform.Find("btn_BuyHeart").gameObject);
		Assert.Equal("POP_BUYHEART_FAIL", Desc());
		Assert.Equal(5, u.hearts);
		Assert.Equal(10, u.Ruby);
		// A heart short, an hour after the lobby's answer: the coin heart is bought, and its button then waits out the cool-down.
		Ok();
		shop.Clicked_Close();
		Settle();
		UIManager.instance.list_SellCoolTime["HEART_COIN"] = new SellInfoCoolTime { productCode = "HEART_COIN", packetTime = GOHelper.GetUnixTimeAtNow() - 3600 };
		u.hearts = GlobalDataManager.UserData.userHeart = 4;
		shop = Shop(PopupManager.instance.panelUITop.obj_Heart);
		Tap(shop.btn_HeartCoin);
		Ok();
		Settle(3f);
		Assert.Equal(5, u.hearts);
		Assert.Equal(700, u.Coin);
		shop = Shop(PopupManager.instance.panelUITop.obj_Heart);
		Assert.True(shop.btn_HeartCoinDisable.activeSelf);
	}

	// The lobby's left panel as EpisodeManager and PanelEpisode set it up from the lounge answer.
	static PanelUILeft LeftPanel()
	{
		var left = GameObject.Find("UI Root/UICam/Panel_UILeft").GetComponent<PanelUILeft>();
		EpisodeManager.uiLeft = left;
		ToC_lounge res = null;
		NetworkManager.instance.sendPacket(new ToS_lounge { episode = 0 }, r => res = (ToC_lounge)r);
		Assert.True(GameHarness.RunUntil(() => res != null));
		left.activeFirstPackage(res.packageInfo.Single(p => p.packageType == "FIRST"));
		left.activeCharacterPackage(res.packageInfo.Single(p => p.packageType == "CHAR"));
		return left;
	}

	static PopupFirstPackage FirstPackage(PanelUILeft left)
	{
		Tap(left.packageFirst);
		Settle();
		var popup = Open<PopupFirstPackage>();
		Assert.NotNull(popup);
		Assert.Equal("$0.01", popup.priceLabel.text);
		Assert.Equal("70%", popup.saleRatioLabel.text);
		Assert.Matches(@"^0[67]d \d\dh$", popup.remainTimeLabel.text);     // the week the server gives a new player
		Tap(popup.transform.Find("btn_Purchase").gameObject);
		Assert.Equal("POP_PURCHASE_STR_01", Desc());
		return popup;
	}

	[Fact]
	public void FirstPackageIsRefusedWhileTheStoreDoesNotPay()
	{
		var u = Lobby();
		var left = LeftPanel();
		var popup = FirstPackage(left);
		Ok();
		Settle();
		Assert.Equal("POP_PURCHASE_CANCEL", Desc());
		Assert.Empty(u.packagesBought);
		Assert.Equal(10, u.Ruby);
		Assert.Equal(1000, u.Coin);
		Assert.True(popup.gameObject.activeSelf);
		Assert.True(left.packageFirst.activeSelf);
	}

	[Fact]
	public void FirstPackagePaidGrantsItsGoodsAndLeavesTheLobby()
	{
		var u = Lobby();
		var left = LeftPanel();
		var popup = FirstPackage(left);
		StandInStore.PayNextPurchaseForTest();
		Ok();
		Settle();
		Assert.Equal("POP_PACKAGE_BUYCOMPLETE", Desc());
		Assert.Contains("PG_FIRST_01", u.packagesBought);
		Assert.Equal(10 + 60, u.Ruby);
		Assert.Equal(1000 + 5000, u.Coin);
		Assert.False(popup.gameObject.activeSelf);
		Assert.False(left.packageFirst.activeSelf);
	}

	[Fact]
	public void CharacterPackageShowsEachCharacterAndIsRefusedUnpaid()
	{
		var u = Lobby();
		var left = LeftPanel();
		Tap(left.packageCharacter);
		Settle();
		var popup = Open<PopupCharPackage>();
		Assert.NotNull(popup);
		var codes = MasterData.instance.getPackageList("PG_CHAR_01").Select(d => d.pg_code).ToList();
		Assert.Equal(codes[0], popup.mainNameLabel.text);
		Tap(popup.characterPanels[1].Find("btn_Select").gameObject);
		Assert.Equal(codes[1], popup.mainNameLabel.text);
		Assert.Equal("$0.01", popup.enablePriceLabel.text);
		Assert.True(popup.enablePriceBtn.activeSelf);
		Tap(popup.enablePriceBtn);
		Ok();
		Settle();
		Assert.Equal("POP_PURCHASE_CANCEL", Desc());
		Assert.Empty(u.packagesBought);
		Assert.Empty(u.chars);
	}

	// As the lobby's gacha button opens it (PanelUIBottom.Clicked_Gacha), after the intro; the first visit's tutorial pages
	// (blank art) open over it and a tap on the last one closes them.
	static PopupGacha Gacha(bool firstVisit = false)
	{
		if (!firstVisit) PlayerPrefs.SetInt("t3gacha", 1);
		var g = PopupManager.instance.Open<PopupGacha>();
		g.SetGachaInfo(null);
		g.SetAnimationType(GachaAnimationType.IDLE);
		Settle(2f);
		if (firstVisit)
		{
			Assert.NotNull(GameHarness.Find("PopupManager/TextureScroller(Clone)/0"));
			Tap(GameHarness.Find("PopupManager/TextureScroller(Clone)"));
			Settle();
			Assert.Null(GameHarness.Find("TextureScroller(Clone)"));
		}
		Assert.True(g.obj_IdleUI.activeInHierarchy);
		return g;
	}

	[Fact]
	public void CoinGachaShowsTheDrawnCharacterAndOwnsIt()
	{
		var u = Lobby();
		var g = Gacha(firstVisit: true);
		Assert.Equal("1,000", g.txt_NormalPrice.text);
		Assert.Equal("30", g.txt_PremiumPrice.text);
		Tap(g.obj_BtnCoin);
		Assert.Equal("SCE_GACHACONF_STR_01", Desc());
		Ok();
		Settle(10f);
		Assert.Single(u.chars);
		string code = u.chars.Keys.Single();
		Assert.Contains(code, GameHarness.Server.Data.Rows("GachaData.db", "SELECT resultcode FROM random_box_data WHERE gachacode = $1", "G_COIN_01").Select(r => (string)r["resultcode"]));
		Assert.Equal(GachaAnimationType.END, g.aniType);
		Assert.True(g.ani_Result.gameObject.activeSelf);
		Assert.Equal(MasterData.instance.getString(code), g.txt_ResultName.text);
		Assert.True(g.obj_ResultNew.activeSelf);
		Assert.False(g.txt_BreakChaName.gameObject.activeInHierarchy);
		Assert.StartsWith(code, g.spine_ResultChar.name);
		Assert.True(g.obj_BtnOnceMore.activeSelf);
		Assert.Equal("1,000", g.txt_OneMoreCnt.text);
		Assert.Equal(0, u.Coin);
		Assert.Equal("0", PopupManager.instance.panelUITop.txt_Coin.text);
		// One more with too few coins: the shop opens on its coin tab.
		Tap(g.obj_BtnOnceMore);
		var p = Open<PopupSystem>();
		Assert.Equal(MasterData.instance.getString("POP_COREQ_STR_01"), p.txt_BuyCashDesc.text);
		Tap(p.btn_BuyCashOK.gameObject);
		Settle();
		var shop = Open<PopupGoods>();
		Assert.NotNull(shop);
		Assert.True(shop.obj_Coin.activeSelf);
		Assert.Single(u.chars);
	}

	[Fact]
	public void PremiumTicketDrawOfAnOwnedCharacterBreaksItsLimit()
	{
		var u = Lobby();
		foreach (var r in GameHarness.Server.Data.Rows("GachaData.db", "SELECT resultcode FROM random_box_data WHERE gachacode = $1", "G_RUBY_01"))
			u.chars[(string)r["resultcode"]] = new GameServer.Buddy { code = (string)r["resultcode"], tier = 1, newFlag = 0 };
		u.gachaTicket = 1;
		LeftPanel();      // any answer brings the ticket count
		var g = Gacha();
		Assert.True(g.obj_BtnPTicket.activeSelf);
		Assert.Equal("1", g.txt_PTicketCnt.text);
		Tap(g.obj_BtnPTicket);
		Ok();
		Settle(10f);
		var b = u.chars.Values.Single(c => c.breakCount == 1);
		Assert.Equal(GachaAnimationType.BREAK, g.aniType);
		Assert.True(g.obj_Break.activeInHierarchy);
		Assert.Equal(MasterData.instance.getString(b.code), g.txt_BreakChaName.text);
		Assert.Equal("POP_GACHADOUBLE_STR", g.txt_BreakDesc.labelKey);
		Assert.Equal("2/6", g.txt_SkillCntAfter.text);
		Assert.False(g.txt_Lv.gameObject.activeInHierarchy);
		Assert.Equal(0, u.gachaTicket);
		Assert.Equal(10, u.Ruby);
		// The break comes with the grade's experience: its OK plays the exp gauge to its end.
		Tap(g.obj_Break.transform.Find("btn_BreakOk").gameObject);
		Settle(3f);
		Assert.Equal(10, b.exp);
		Assert.Equal("+10", g.txt_GainExp.text);
		Assert.True(g.btn_ExpOk.gameObject.activeInHierarchy);
	}
}
