/*
 * Shows a notice popup that either lists banners or opens straight to one event's detail image and
 * remaining time. Init picks the view: an eventId found in the UI manager's event dictionary goes
 * to the detail view with the back button hidden, and anything else shows the list. Each table
 * cell is filled by OnUpdateCellItemAtIndex, and tapping a cell opens the same detail view through
 * Set_DetailView. Clicked_Today toggles a flag that Clicked_Close reads to store today's date
 * before it runs the close callback.
 */
using UnityEngine;

public class PopupNotice : MonoBehaviour
{
	public GameObject obj_NoticeList;
	public GameObject obj_NoticeDetail;
	public GameObject obj_TableViewShadow;
	public UITableView obj_TableView;
	public GameObject obj_TodayCheck;
	public UI2DSprite img_Detail;
	public BTLabel txt_Timer;
	public BTButton btn_Back;

	private System.Action closeCallBack;
	/// <summary>
	/// Starts false, so the check mark is hidden on Init; only Clicked_Today changes it and only
	/// Clicked_Close reads it.
	/// </summary>
	private bool b_TodayCheck=false;

	public void Init(System.Action _closeCallBack, int eventId = -1)
	{
		Singleton<SoundManager>.instance.PlaySound("popup_basic");
		closeCallBack = _closeCallBack;

		obj_TodayCheck.SetActive (b_TodayCheck);
		// One cell per banner entry; each banner entry is a key into list_Event, resolved in
		// OnUpdateCellItemAtIndex.
		obj_TableView.SetCellCount(Singleton<UIManager>.instance.list_Banner.Count);
		obj_TableView.SetFocusCellItemIndex(0);

		if (Singleton<UIManager>.instance.list_Banner.Count > 0) {
			obj_TableViewShadow.SetActive(true);
		} else {
			obj_TableViewShadow.SetActive(false);
		}

		if (eventId != -1 && Singleton<UIManager>.instance.list_Event.ContainsKey(eventId)) {
			EventInfoData data = Singleton<UIManager>.instance.list_Event [eventId];
			obj_NoticeList.SetActive (false);
			obj_NoticeDetail.SetActive (true);
			btn_Back.gameObject.SetActive (false);
			// Remaining time is the server's rmnTime minus the time elapsed since updTime, e.g.
			// 3600 - (1600 - 1000) = 3000.
			long rmnTime = data.rmnTime - (GOHelper.GetUnixTimeAtNow () - data.updTime);
			Set_DetailView (data.imgUrl2, rmnTime);
		} else {
			obj_NoticeList.SetActive (true);
			obj_NoticeDetail.SetActive (false);
			btn_Back.gameObject.SetActive (true);
		}
	}

	public void Set_DetailView(string _url, long _rmnTime)
	{
		// Clearing the sprite first keeps an earlier detail image from showing while the new
		// download runs.
		img_Detail.sprite2D = null;
		Singleton<NetworkManager>.instance.sendDownloadImg(_url, img_Detail, true);
		txt_Timer.text = GOHelper.GetTimeString((int)_rmnTime);
		// The detail view hides the list shadow; Clicked_Back turns it on again.
		obj_TableViewShadow.SetActive(false);
	}

	public void Clicked_Close()
	{
		// Close is given an empty action, so the date write and the callback below run straight
		// away rather than after the close.
		Singleton<PopupManager>.instance.Close(gameObject,0f,()=>{},false);

		// Only the date string is stored, so the key holds the date of the day it was closed,
		// written month/day/year whatever the device's format.
		if (b_TodayCheck) {
			System.DateTime today = System.DateTime.Now;
			PlayerPrefs.SetString("TodayNotice", today.ToString ("M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture));
		}

		if( closeCallBack != null )
			closeCallBack();
	}

	public void Clicked_Today()
	{
		b_TodayCheck = ! b_TodayCheck;
		obj_TodayCheck.SetActive (b_TodayCheck);
	}

	public void Clicked_Back()
	{
		obj_NoticeDetail.SetActive (false);
		obj_NoticeList.SetActive (true);

		// Back restores the shadow only while the event dictionary has entries.
		if (Singleton<UIManager>.instance.list_Event.Count > 0) {
			obj_TableViewShadow.SetActive(true);
		} else {
			obj_TableViewShadow.SetActive(false);
		}
	}

	public void OnUpdateCellItemAtIndex(int index, GameObject obj) {
		// Indices past the banner list leave the cell as it is, e.g. with 3 banners index 3
		// returns at once.
		if (index > Singleton<UIManager>.instance.list_Banner.Count - 1) {
			return;
		}
		// The event is captured by the tap closure below, so each cell opens its own event's
		// detail.
		EventInfoData data = Singleton<UIManager>.instance.list_Event[Singleton<UIManager>.instance.list_Banner [index]];
		NoticeItem nc = obj.GetComponent<NoticeItem>();
		// The tap handler does not touch btn_Back; it keeps the state Init gave it.
		nc.Set_Notice(Singleton<UIManager>.instance.list_Event[Singleton<UIManager>.instance.list_Banner [index]].imgUrl, ()=>{
			obj_NoticeDetail.SetActive (true);
			obj_NoticeList.SetActive (false);
			long rmnTime = data.rmnTime - (GOHelper.GetUnixTimeAtNow () - data.updTime);
			Set_DetailView (data.imgUrl2, rmnTime);
		});
	}
}
