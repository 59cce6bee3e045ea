/*
 * Mailbox popup listing the gifts in UIManager.list_GiftData. Init sets the accept-all buttons and
 * the table, starts a once-per-second countdown and warns when the list has reached
 * giftbox_gift_max. Cor_RemainTimer counts down the visible rows, drops expired gifts from the
 * shared list and restarts itself after the table is redrawn. Accept-all sends ToS_gettingmailall,
 * reports the outcome, replaces the list with the server's gifts and restarts the timer. Closing
 * stops the coroutines, guards input briefly, empties the table and runs the close callback.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class PopupMailBoxList : MonoBehaviour {
	[Header("< ContainerRoot >")]
	public GameObject obj_Screen;

	[Header("< MessageTable >")]
	public  GameObject	obj_Gift;
	public 	UITableView	obj_GiftTable;
	public 	GameObject	obj_GiftTableShadow;

	[Header("< BtnList >")]
	public GameObject btn_AllAccept;
	public GameObject btn_AllAcceptDis;


	public TestGetGiftBtn test_GiftBtn;


	//< CallBack 함수
	private System.Action openCallBack, closeCallBack;

	private bool b_GiftLimitCount 		= false;
	private bool b_MessageLimitCount 	= false;



	//< 우편함 팝업 초기화
	public void Init(System.Action _closeCallBack = null)
	{
		this.closeCallBack = _closeCallBack;
		this.b_GiftLimitCount 		= false;
		this.b_MessageLimitCount 	= false;

		this.obj_Screen.SetActive (true);

		this.Set_AllAcceptBtn ();
		this.Set_TableView (true);

		base.StartCoroutine (this.Cor_RemainTimer ());

		// 최대보유가능 우편 표시
		if (MasterData.instance.startTable.ContainsKey ("giftbox_gift_max")
			&& !b_GiftLimitCount
			&& Singleton<UIManager>.instance.list_GiftData.Count >= Convert.ToInt32(MasterData.instance.startTable["giftbox_gift_max"].startvalue)) {

			// Reached when the list holds at least giftbox_gift_max gifts, e.g. a startvalue of
			// 100 with 100 gifts.
			b_GiftLimitCount = true;
			PopupSystem popup = Singleton<PopupManager>.instance.Open <PopupSystem>();
			popup.Init (SYSTEMPOPUP_TYPE.WARNING, false);
			popup.SetWarning("GIFT_MAX_DESC");
		} 
	}



	//< 우편함 테이블뷰 초기화
	private void Set_TableView(bool _b_FocusZero)
	{
		this.obj_GiftTable.SetCellCount (Singleton<UIManager>.instance.list_GiftData.Count);
		// true returns focus to the first row.
		if (_b_FocusZero) {
			this.obj_GiftTable.SetFocusCellItemIndex (0);
		}

		if (Singleton<UIManager>.instance.list_GiftData.Count > 0) {
			this.obj_GiftTableShadow.SetActive (true);
		} else {
			this.obj_GiftTableShadow.SetActive (false);
		}
	}



	//< 전체수령 버튼 갱신
	private void Set_AllAcceptBtn()
	{
		if (Singleton<UIManager>.instance.list_GiftData.Count > 0) {
			this.btn_AllAccept.SetActive (true);
			this.btn_AllAcceptDis.SetActive (false);
		} else {
			this.btn_AllAccept.SetActive (false);
			this.btn_AllAcceptDis.SetActive (true);
		}
	}



	//< 선물 남은시간 체크 함수
	private IEnumerator Cor_RemainTimer()
	{
		bool b_Remove = false;

		while (true) {
			b_Remove = false;

			// Only active cells are ticked. Each refreshes its display and then decrements
			// remainTime by one, matching the one-second wait below.
			foreach (GameObject obj in this.obj_GiftTable.GetCellList()) {
				if (obj.activeSelf) {
					GiftBoxItem item = obj.GetComponent<GiftBoxItem> ();

					// A row at 0 or less is removed from the shared list. The loop iterates the
					// table's cell list, not list_GiftData, so the removal does not disturb the
					// iteration.
					if (item.remainTime <= 0) {
						b_Remove = true;
						Singleton<UIManager>.instance.list_GiftData.Remove (item.mailData);
					} else {
						item.SetRemainTime ();
						--item.remainTime;
					}
				}
			}

			// After a removal the table is resized and redrawn, and this coroutine ends.
			// UpdatingTable restarts it after the end of the frame, so the next pass reads the
			// rebuilt cells.
			if (b_Remove) {
				this.obj_GiftTable.SetCellCount (Singleton<UIManager>.instance.list_GiftData.Count);
				this.obj_GiftTable.UpdateCellItemAtRange (0, Singleton<UIManager>.instance.list_GiftData.Count);

				base.StartCoroutine (this.UpdatingTable ());
				yield break;
			} else {
				yield return new WaitForSeconds (1.0f);
			}
		}
	}

	private IEnumerator UpdatingTable()
	{
		yield return new WaitForEndOfFrame ();
		base.StartCoroutine (this.Cor_RemainTimer ());
	}


	// 전체 수령 가능한 첨부파일 확인
	private bool CheckAllAccept()
	{
		bool bEnable = false;
		foreach (MailBoxData data in Singleton<UIManager>.instance.list_GiftData) {
			// Accept-all goes ahead when any gift has attachType 1, 2, 3, 4, 5 or 8; otherwise
			// only a system message is shown.
			if (data.attachType == 1 || data.attachType == 3 || data.attachType == 4 || data.attachType == 8 || data.attachType == 2 || data.attachType == 5) {
				bEnable = true;
				break;
			}
		}

		return bEnable;
	}



	//< 전체수령 버튼(AllAccept) 눌렀을때
	public void Clicked_AllAccept()
	{
		if (!CheckAllAccept ()) {
			PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem> ();
			popup.Init (SYSTEMPOPUP_TYPE.SYSTEM_OK, false);
			popup.SetSystemText ("POP_ALLACCEPT_STR_11");
			return;
		}

		// Stops the countdown so it cannot remove gifts while the response rebuilds the list; the
		// countdown is restarted at the end of the callback.
		base.StopAllCoroutines ();

		ToS_gettingmailall packet = new ToS_gettingmailall ();
		Singleton<NetworkManager>.instance.sendPacket (packet, delegate (ToC_Base response) {
			ToC_gettingmailall recv = response as ToC_gettingmailall;
			Singleton<PopupManager>.instance.panelUITop.SetTopUI();

			bool bFail = false;
			// The result counts as failed when a returned mail matching a local gift has rmnCount
			// of 0 or less, or attachCount minus rmnCount above 0. For example, attachCount 10
			// with rmnCount 4 gives 6 and fails. break leaves only the inner loop.
			foreach(GiftRemainCount remainCount in recv.mailbox) {
				for(int j=0; j<Singleton<UIManager>.instance.list_GiftData.Count; j++) {
					if (remainCount.mailId == Singleton<UIManager>.instance.list_GiftData[j].mailId) {
						if(remainCount.rmnCount <= 0) {
							bFail = true;
							break;
						}
						else {
							if(Singleton<UIManager>.instance.list_GiftData[j].attachCount - remainCount.rmnCount > 0) {
								bFail = true;
								break;
							}
						}
					}
				}
			}

			PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem> ();
			popup.soundType = ATTACH_TYPE.AT_NONE;
			popup.Init (SYSTEMPOPUP_TYPE.SYSTEM_OK, false);
			if (bFail) {
				popup.SetSystemText ("POP_ALLACCEPT_STR_01");
			} else {
				popup.SetSystemText ("POP_ALLACCEPT_STR_11");
			}

			// The local list is replaced, not merged, by the server's gifts, and each is stamped
			// with the current time as updTime.
			Singleton<UIManager>.instance.list_GiftData.Clear ();
			if (recv.gift != null && recv.gift.Count > 0) {
				Singleton<UIManager>.instance.list_GiftData.AddRange (recv.gift);
			}
			foreach(var gift in Singleton<UIManager>.instance.list_GiftData) {
				gift.updTime = GOHelper.GetUnixTimeAtNow();
			}

			this.Set_AllAcceptBtn ();
			this.obj_GiftTable.SetCellCount (Singleton<UIManager>.instance.list_GiftData.Count);
			this.obj_GiftTable.SetFocusCellItemIndex (0);
			if (Singleton<UIManager>.instance.list_GiftData.Count > 0) {
				this.obj_GiftTableShadow.SetActive (true);
			} else {
				this.obj_GiftTableShadow.SetActive (false);
			}

			// newGiftCount is set to the new list size before the badge is refreshed.
			Singleton<UIManager>.instance.newGiftCount = Singleton<UIManager>.instance.list_GiftData.Count;

			EpisodeManager.SetMailBoxBadge ();
			base.StartCoroutine (this.Cor_RemainTimer ());
		});
	}



	//< 닫기 버튼(Close) 눌렀을때
	public void Clicked_Close()
	{
		this.StopAllCoroutines ();
		// Started after StopAllCoroutines so it is not stopped. It guards input for 0.28 s, just
		// under the 0.3 s close, then empties the table and runs closeCallBack.
		this.StartCoroutine (this.Cor_ClickedClose ());
		
		Singleton<PopupManager>.instance.Close (this.transform.gameObject, 0.3f, delegate () {
		});
	}

	private IEnumerator Cor_ClickedClose()
	{
		Singleton<PopupManager>.instance.enableFrontGuard (true);
		yield return new WaitForSeconds (0.28f);
		Singleton<PopupManager>.instance.enableFrontGuard (false);

		this.obj_GiftTable.SetCellCount (0);

		if (this.closeCallBack != null) {
			this.closeCallBack.Invoke ();
		}
	}




	public void Clicked_TestGift()
	{
	}



	//< 우편함 테이블 뷰 업데이트 함수
	public void OnUpdateTableViewForGift (int index, GameObject obj) 
	{
		// Rows with mailType 6 and ordinary rows both remove their row after the end of the frame.
		// A row with attachType 6 instead clears the whole list, runs closeCallBack and closes the
		// popup at once.
		GiftBoxItem item = obj.GetComponent<GiftBoxItem> ();
		MailBoxData data = Singleton<UIManager>.instance.list_GiftData [index];
		item.Set_Mail (data, index);
		// 친구요청 인경우
		if (data.mailType == 6) {
			item.Set_AcceptCallback (delegate(int idx) {
				StartCoroutine(CorUpdateTableView(idx));
			});
		} else if (data.attachType == 6) {	//이벤트 보물찾기인 경우
			item.Set_AcceptCallback (delegate(int idx) {
				Singleton<UIManager>.instance.list_GiftData.Clear ();

				if (this.closeCallBack != null) {
					this.closeCallBack.Invoke ();
				}
				
				Singleton<PopupManager>.instance.Close (this.transform.gameObject, 0.0f, null);
			});
		}
		else {
			item.Set_AcceptCallback (delegate(int idx) {
				StartCoroutine(CorUpdateTableView(idx));
			});
		}
	}


	private IEnumerator CorUpdateTableView(int index) {
		yield return new WaitForEndOfFrame ();
		// Animates removal of row index over 0.5 s, then shows the shadow only while gifts remain.
		this.obj_GiftTable.UpdateCellItemToRemove (index, 0.5f);
		if (Singleton<UIManager>.instance.list_GiftData.Count > 0) {
			this.obj_GiftTableShadow.SetActive (true);
		} else {
			this.obj_GiftTableShadow.SetActive (false);
		}
	}
}
