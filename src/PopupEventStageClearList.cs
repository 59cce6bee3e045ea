/*
 * Lists event stage clear entries from UIManager's shared list in a table view, with a countdown
 * to the end of the event. Init resets the current-stage flag, restarts the timer and sizes the
 * table. OnUpdateTable then fills each cell, marking the first entry it fills that is not cleared
 * as the current stage.
 */
using UnityEngine;
using System;
using System.Collections;

public class PopupEventStageClearList : MonoBehaviour
{
	public 	BTLabel 		txt_Timer;
	public	UITableView		obj_TableView;
	public	GameObject		obj_TableViewShadow;

	private bool			b_CurStage;
	
	public void Init(EventInfoData data)
	{
		Singleton<SoundManager>.instance.PlaySound("popup_basic");

		// Stops any countdown from an earlier Init before starting a new one.
		StopAllCoroutines();

		b_CurStage= false;

		if(data == null)
			return;

		// Remaining time is the server's remaining seconds minus the time since its update stamp:
		// rmnTime 3600, updated 600 seconds ago, gives 3000.
		long remainTime = data.rmnTime - (GOHelper.GetUnixTimeAtNow() - data.updTime);
		StartCoroutine(timeCheck(remainTime, txt_Timer, null));

		obj_TableView.SetCellCount(Singleton<UIManager>.instance.list_EventStageClearData.Count);
		obj_TableView.SetFocusCellItemIndex(0, false);

		if(Singleton<UIManager>.instance.list_EventStageClearData.Count > 0)
			obj_TableViewShadow.SetActive(true);
		else
			obj_TableViewShadow.SetActive(false);
	}

	/// <summary>
	/// While days remain, the label updates after an hour plus ten seconds; while hours remain,
	/// after a minute plus three seconds; otherwise every second. The loop ends after the wait that
	/// follows a remainder of zero or less, then runs timeEnd.
	/// </summary>
	public IEnumerator timeCheck(long remainTime, UILabel targetLabel, Action timeEnd) {
		float startTime = Time.time;

		while (true) {
			float deltaTime = Time.time - startTime;
			long currentRemainTime = remainTime - (long) deltaTime;
			MathHelper.CustomTime ct = MathHelper.convertToCustomTime(currentRemainTime);

			targetLabel.text = StringHelper.convertTimeToStrDHMS(ct);

			float waitTime = 1.0f;

			if (ct.day != 0) {
				waitTime = MathHelper.hourInSec + 10;
			} else if (ct.hour != 0) {
				waitTime = MathHelper.minInSec + 3;
			} else {
				waitTime = 1.0f;
			}

			yield return new WaitForSeconds(waitTime);

			if (currentRemainTime <= 0) {
				break;
			}
		}

		if (timeEnd != null)
			timeEnd();
	} 

	public void Clicked_Close()
	{
		Singleton<PopupManager>.instance.Close(gameObject, 0.3f);
	}

	public void OnUpdateTable(int index, GameObject obj)
	{
		if(index >= Singleton<UIManager>.instance.list_EventStageClearData.Count)
			return;

		StageClearEventItem logItem = obj.GetComponent<StageClearEventItem>();
		EventStageClearData data = Singleton<UIManager>.instance.list_EventStageClearData[index];

		// The flag is reset only in Init, so at most one cell per Init gets the current-stage
		// mark, and it depends on the order cells are filled.
		if(!b_CurStage && data.clearFlag == 0)
		{
			b_CurStage = true;
			logItem.SetData(data, true);
		}
		else
		{
			logItem.SetData(data, false);
		}

		// Any cell's go action closes this list popup.
		logItem.SetGoCallBack(()=>{
			Singleton<PopupManager>.instance.Close(gameObject);
		});
	}
}
