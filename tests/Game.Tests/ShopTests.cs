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
		UnityHost.RegisterScene("ShopLobby", () => { Scenes.Obj("UI Root/Camera", "Camera"); Scenes.Obj("PopupManager", "PopupManager"); Scenes.ShopPrefabs(); Scenes.Activate(); });
		GameHarness.Load("ShopLobby");
		Purchaser.instance.InitializePurchasing();
		ToC_guestlogin res = null;
		NetworkManager.instance.sendPacket(new ToS_guestlogin { mid = "", osType = 3, region = "KR", language = "EN" }, r => res = (ToC_guestlogin)r);
		Assert.True(GameHarness.RunUntil(() => res != null));
		GlobalDataManager.UserData.userID = res.userId;
		GlobalDataManager.UserData.accessToken = res.accessToken;
		NetworkManager.instance.hmac = System.Convert.FromBase64String(res.hmacKey);
		PopupManager.instance.panelUITop.SetTopUI();
		return GameHarness.Server.Game.users.First(u => u.userId == res.userId);
	}

	static string Label(BTLabel l) => l.GetComponent<UILabel>().text;
	static T Open<T>() where T : Component => PopupManager.instance.FindOpenPopup<T>();
	static void Tap(GameObject go) { Assert.True(go.activeInHierarchy, go.name + " not shown"); UICamera.Tap(go); UnityHost.Frame(); }
	static void Settle(float s = 1f) { UnityHost.Run(s); GameHarness.RunUntil(() => true); }

	// The system popup's OK (after its 0.3 s close the OK callback runs).
	static void Ok() { var p = Open<PopupSystem>(); Assert.NotNull(p); Tap(p.btn_SystemOK.gameObject); Settle(); }

	[Fact]
	public void BuyCoinsWithRubiesFromTheTopBar()
	{
		var u = Lobby();
		var top = PopupManager.instance.panelUITop;
		Assert.Equal("10", Label(top.txt_Ruby));
		Assert.Equal("1,000", Label(top.txt_Coin));
		top.Clicked_Coin();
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
}
