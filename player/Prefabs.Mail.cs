// The mail, friend and account-link prefabs (cached Resources.Load templates; PopupGiftBox is set up in Scenes.Challenge.cs): buttons wired as the prefabs wire them, table cells and their
// callbacks named, labels that show string-table keys marked so.
using UnityEngine;

public static partial class Scenes
{
    static void Keys(params BTLabel[] labels) { foreach (var l in labels) l.usingStrTable = true; }
    // The labels (by field) that the prefab marks as showing string-table keys: the code gives them keys.
    static void Keys(Component c, params string[] fields) { foreach (string f in fields) EvField<BTLabel>(c, f).usingStrTable = true; }
    // Parts that the prefab holds inside a group object, shown or hidden with it.
    static void Under(GameObject group, params Component[] parts) { foreach (var p in parts) p.transform.SetParent(group.transform, false); }

    // Inside a scene builder the blank fill of loaded templates waits until the builder returns: the set-up then runs from this
    // object's Awake, which comes after the fill.
    class MailSetUp : MonoBehaviour { void Awake() { MailPrefabs(); Object.Destroy(gameObject); } }

    public static void MailPrefabs()
    {
        var t = Resources.Load<GameObject>("Prefabs/Popup/PopupMailBoxList").GetComponent<PopupMailBoxList>();
        if (t == null || t.obj_GiftTable == null)
        {
            new GameObject("MailSetUp").AddComponent<MailSetUp>();
            return;
        }
        var mail = Tmpl<PopupMailBoxList>("PopupMailBoxList");
        mail.obj_GiftTable.onUpdateCell = "OnUpdateTableViewForGift";
        var row = mail.obj_GiftTable.cellPrefab.GetComponent<GiftBoxItem>();
        Wire(row, "btn_Accept", row, "Clicked_Accept");
        Keys(row.txt_Desc, row.txt_Message);
        // A gift's parts sit in its gift box, a heart request's in its message box (only one of them is shown).
        Under(row.obj_GiftBox, row.img_Item, row.img_Cha, row.txt_Desc, row.txt_Amount, row.txt_RemainTime, row.obj_Heart.transform, row.obj_Ruby.transform, row.obj_Coin.transform);
        Under(row.obj_MessageBox, row.img_Guest, row.img_FBThumbnail, row.txt_Message, row.txt_Time);
        EvAtlas(row.img_Item, row.img_Cha);
        Wire(mail.btn_AllAccept, mail, "Clicked_AllAccept");
        Wire(mail, "btn_Close", mail, "Clicked_Close");

        var rank = Tmpl<PopupFriendRank>("PopupFriendRank");
        rank.tb_FriendList.onUpdateCell = "OnUpdateCellItemAtIndex";
        foreach (var item in new[] { rank.tb_FriendList.cellPrefab.GetComponent<FriendRankItem>(), rank.obj_MyRank })
        {
            Wire(item.btn_HeartSend, item, "Clicked_SendHeart");
            Wire(item.btn_HeartMessage, item, "Clicked_ReqeustHeart");
            Keys(item.txt_ScoreTitle);
            EvAtlas(item.img_CHA);
        }
        Wire(rank.btn_Invite, rank, "Clicked_Invite");
        Wire(rank.btn_FaceBookLogin, rank, "Clicked_FaceBookLogin");
        Wire(rank.img_StageBG.gameObject, rank, "Clicked_Stage");
        Wire(rank.img_StarBG.gameObject, rank, "Clicked_Star");
        Wire(rank, "btn_Share", rank, "Clicked_ShareInvite");
        Wire(rank, "btn_Close", rank, "Clicked_Close");

        var acc = Tmpl<PopupUserAccount>("PopupUserAccount");
        Keys(acc.txt_curEpisode, acc.txt_curStage, acc.txt_befEpisode, acc.txt_befStage);
        Wire(acc.obj_curBgNormal, acc, "Clicked_Current");
        Wire(acc.obj_befBgNormal, acc, "Clicked_Before");
        Wire(acc, "btn_OK", acc, "Clicked_OK");
        Wire(acc, "btn_Close", acc, "Clicked_Close");
    }
}
