using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

/// <summary>The mailbox (PopupMailBoxList, GiftBoxItem) and friends (PopupFriendRank, FriendRankItem, linking Facebook) in the lobby.</summary>
public class MailFriendTests
{
	readonly ITestOutputHelper output;
	public MailFriendTests(ITestOutputHelper output) { this.output = output; }

	const string Bottom = "UI Root/UICam/Panel_UIBottom/OBJ_BTNs/";

	// The lobby reached through the title as a new guest; the server's record of that guest.
	static GameServer.User Lobby(string dir = null)
	{
		GameHarness.StartToLobby(dir);
		Scenes.MailPrefabs();
		Settle(2f);
		return GameHarness.Server.Game.users.First(u => u.userId == GlobalDataManager.UserData.userID);
	}

	static void Settle(float s = 1f) { for (float t = 0; t < s; t += 0.1f) UnityHost.RunRealtime(0.1f); }
	static bool Until(Func<bool> done, float s = 20f) => GameHarness.RunUntil(done, s);
	static T Open<T>() where T : Component => PopupManager.instance.FindOpenPopup<T>();
	static string Text(BTLabel l) => l.GetComponent<UILabel>().text;
	static void Tap(GameObject go) { Assert.True(go.activeInHierarchy, go.name + " not shown"); UICamera.Tap(go); UnityHost.Frame(); }
	static void Ok() { var p = Open<PopupSystem>(); Assert.NotNull(p); Tap(p.btn_SystemOK.gameObject); Settle(); }
	static string SystemText() => Open<PopupSystem>() is PopupSystem p ? Text(p.txt_SystemDesc) : null;

	static GiftBoxItem[] Rows(PopupMailBoxList box) => box.obj_GiftTable.GetCellList().Where(c => c.activeSelf).Select(c => c.GetComponent<GiftBoxItem>()).ToArray();
	static GiftBoxItem Row(PopupMailBoxList box, ATTACH_TYPE t) => Rows(box).First(r => r.mailData.attachType == (int)t);

	static PopupMailBoxList OpenMailbox()
	{
		GameHarness.Tap(Bottom + "BTN_GiftBox");
		Assert.True(Until(() => Open<PopupMailBoxList>() != null), "no mailbox");
		Settle(0.5f);
		return Open<PopupMailBoxList>();
	}

	[Fact]
	public void ClaimOneGiftThenAllEmptiesTheMailbox()
	{
		var u = Lobby();
		var top = PopupManager.instance.panelUITop;
		var box = OpenMailbox();
		Assert.Equal(u.mail.Count, Rows(box).Length);
		Assert.True(Rows(box).Length >= 3);
		output.WriteLine(Commands.Show("PopupManager/PopupMailBoxList(Clone)"));
		string ruby = Text(top.txt_Ruby);
		Tap(Row(box, ATTACH_TYPE.AT_RUBY).transform.Find("btn_Accept").gameObject);
		Assert.True(Until(() => Open<PopupSystem>() != null), "no claim popup");
		output.WriteLine(Commands.Show("PopupManager"));
		Assert.Equal("You received Ruby x10.", SystemText());
		Assert.Equal(int.Parse(ruby) + 10, int.Parse(Text(top.txt_Ruby)));
		Ok();
		Assert.Equal(u.mail.Count, Rows(box).Length);

		Tap(box.btn_AllAccept);
		Assert.True(Until(() => Open<PopupSystem>() != null), "no claim-all popup");
		Ok();
		Assert.Empty(u.mail);
		Assert.Empty(Rows(box));
		Assert.True(box.btn_AllAcceptDis.activeSelf);
	}
}
