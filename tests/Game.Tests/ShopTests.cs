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
			string dir = DataFolder.NewDir();
			var dbs = new Dictionary<string, Sqlite>();
			foreach (string sql in Directory.GetFiles(DataFolder.Path, "*.sql"))
			{
				string db = Path.Combine(dir, Path.GetFileNameWithoutExtension(sql) + ".db");
				DataFolder.BuildDb(sql, db);
				var s = new Sqlite();
				s.OpenSqlite("URI=file:" + db);
				dbs[Path.GetFileName(db)] = s;
			}
			MasterData.instance.loadDataFromSqlite(dbs);
			foreach (var s in dbs.Values) s.CloseSqlite();
		}
		Scenes.ShopPrefabs();
		UnityHost.RegisterScene("ShopLobby", () => { Scenes.Obj("UI Root/Camera", "Camera"); Scenes.Obj("PopupManager", "PopupManager"); Scenes.Activate(); });
		GameHarness.Load("ShopLobby");
		// Unpaced frames do not wait for NetworkManager's HttpClient requests: a long timeout keeps a slow first reply from failing.
		NetworkManager.instance.timeout = 600f;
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

	static string Label(BTLabel l) => l.GetComponent<UILabel>().text;
	// The popup of that type when it is open (FindOpenPopup's GetComponent would add T to a blank popup).
	static T Open<T>() where T : Component { var p = PopupManager.instance.FindPopup<T>(); return p != null && p.gameObject.activeSelf ? p : null; }
	static void Tap(GameObject go) { Assert.True(go.activeInHierarchy, go.name + " not shown"); UICamera.Tap(go); UnityHost.Frame(); }
	// Simulated seconds, with real pauses so that the server's replies come in between frames.
	static void Settle(float s = 1f) { for (float t = 0; t < s; t += 0.1f) { UnityHost.Run(0.1f); System.Threading.Thread.Sleep(10); } }

	// The system popup's OK (after its 0.3 s close the OK callback runs).
	static void Ok() { var p = Open<PopupSystem>(); Assert.NotNull(p); Tap(p.btn_SystemOK.gameObject); Settle(); }

	[Fact]
	public void BuyCoinsWithRubiesFromTheTopBar()
	{
		var u = Lobby();
		var top = PopupManager.instance.panelUITop;
		Assert.Equal("10", Label(top.txt_Ruby));
		Assert.Equal("1,000", Label(top.txt_Coin));
		Tap(top.obj_Coin);
		var shop = Open<PopupGoods>();
		Assert.True(shop.obj_Coin.activeInHierarchy);
		var cell = shop.obj_CoinTable.GetCellList()[0].GetComponent<GoodsItem>();
		Tap(cell.transform.Find("btn_Buy").gameObject);
		Ok();
		Settle(3f);
		Assert.Equal(0, u.Ruby);
		Assert.Equal(2000, u.Coin);
		Assert.Equal("0", Label(top.txt_Ruby));
		Assert.Equal("2,000", Label(top.txt_Coin));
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
	}
}
