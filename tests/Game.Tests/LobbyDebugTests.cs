using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
public class LobbyDebugTests
{
	readonly ITestOutputHelper o;
	public LobbyDebugTests(ITestOutputHelper o) { this.o = o; }
	[Fact]
	public void Dbg()
	{
		GameHarness.StartToLobby();
		var t = PopupManager.instance.panelUITop;
		o.WriteLine("heart " + t.txt_Heart.GetHashCode() + " badges " + t.obj_BadgeCoin.txt_Badge.GetHashCode() + " " + t.obj_BadgeRuby.txt_Badge.GetHashCode() + " " + t.obj_BadgeHeart.txt_Badge.GetHashCode() + " cool " + t.txt_HeartCoolTime.GetHashCode());
		o.WriteLine(t.txt_Heart.usingStrTable + " " + t.obj_BadgeCoin.name + " " + t.obj_BadgeCoin.transform.parent.name + " " + t.obj_BadgeCoin.txt_Badge.transform.parent.name);
		var tpl = Resources.Load<GameObject>("Prefabs/Popup/Panel_UITop").GetComponent<PanelUITop>();
		for (int i = 0; i < tpl.transform.childCount; i++) o.WriteLine("child " + tpl.transform.GetChild(i).name);
		o.WriteLine("tpl " + (tpl.txt_Heart == tpl.obj_BadgeCoin.txt_Badge) + " " + tpl.txt_Heart.usingStrTable);
	}
}
