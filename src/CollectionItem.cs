/*
 * Builds one collection-set entry in a character collection screen and runs its reward countdown.
 * Set_CollcectionInfo resets the per-set state, derives the remaining reward time from the owned
 * data, fills the character slots and then chooses the reward button state. A one-second coroutine
 * counts the remaining time down and unlocks the button at zero. Clicked_Reward sends the claim to
 * the server and, on the response, restarts the cycle by calling Set_CollcectionInfo again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CollectionItem : MonoBehaviour {
	
	public StarLevel	obj_Star;
	public BTLabel		txt_Name;
	public UIGrid		obj_ChaList;

	public BTLabel		txt_EffectTitle;
	public BTLabel		txt_EffectDesc;
	public BTButton		btn_EffectBtn;
	public UISprite		img_EffectIcon;
	public BTLabel		txt_EffectCollect;
	public BTLabel		txt_EffectTime;
	public BTLabel		txt_EffectGet;
	public GameObject	obj_EffectComplete;
	public UIProgressBar pb_EffectGauge;

	public int			index;				// 현재 인덱스
	
	string				setId;				// 세트 ID
	int					charTotalCnt;		// 세트에 포함된 전체 캐릭터 수
	int					charOwnCnt;			// 보유 캐릭터 수
	
	int					rewardintervalTime;	// 리워드 지급 주기 (초 단위)
	int					rewardRemainTime;	// 리워드 지급 남은 시간 (초 단위)
	long				rewardUpdTime;		// 타이머 차이

	public void Set_CollcectionInfo(int _index, SetEffectData _data, CollectionData _ownData = null)
	{
		// Stops any timer left from an earlier call, so two countdowns never tick on the same
		// fields.
		StopAllCoroutines();

		index = _index;
		name = Singleton<UIManager>.instance.StringAdder("Col_Item_", (index + 1).ToString());

		txt_Name.text = _data.stringkey;

		txt_EffectTitle.text = _data.stringkey;
		txt_EffectDesc.Format(_data.skillcode + "_DESC", _data.seteffectvalue_1, _data.seteffectvalue_2);

		// All counters are zeroed so that a set with no owned data shows nothing left over from
		// the previous set.
		int rewardState = 0;
		rewardintervalTime = 0;
		rewardRemainTime = 0;
		charTotalCnt = 0;
		charOwnCnt = 0;
		rewardUpdTime = 0;

		List<string> own = new List<string>();

		if (_ownData != null)
		{
			rewardState = _ownData.rwdState;
			rewardintervalTime = _ownData.rwdInterval;
			// Subtracts the seconds elapsed since updTime; for example, rmnTime 600 saved 100
			// seconds ago gives 500, and the result can go negative.
			rewardRemainTime = _ownData.rmnTime - (int)(GOHelper.GetUnixTimeAtNow() - _ownData.updTime);
			charOwnCnt = _ownData.characters.Count;
			rewardUpdTime = _ownData.updTime;

			own.AddRange(_ownData.characters);
		}

		// Must run before the count text below, because it fills charTotalCnt.
		Set_CharacterList(_data.setid, own);
		obj_Star.SetStarLevel(_data.tier);
		Set_BtnState(_data.skillcode, rewardState);

		// 보유 숫자 체크
		txt_EffectCollect.text = string.Format("[FCDB3D]{0}[-]  /  {1}", charOwnCnt, charTotalCnt);
	}

	/// <summary>
	/// Shows one child slot per master character of the set, in order, and hides the extra slots;
	/// characters beyond the child count get no slot.
	/// </summary>
	int Set_CharacterList(string _setId, List<string> _own)
	{
		setId = _setId;

		List<CharInfoData> list = MasterData.instance.GetCharInfoDataCollection(_setId);
		charTotalCnt = list.Count;
		int result = 0;

		int i = 0;
		foreach (Transform tr in obj_ChaList.transform)
		{
			CollectionChaData chaData = tr.GetComponent<CollectionChaData>();

			tr.name = Singleton<UIManager>.instance.StringAdder("Cha_Item_", (i + 1).ToString());

			if (i < list.Count)
			{
				chaData.gameObject.SetActive(true);
				chaData.SetChaData(list[i], _own);
				result = list[i].tier;
			}
			else
				chaData.gameObject.SetActive(false);

			i++;
		}
		return result;
	}

	void Set_BtnState(string _skillCode, int _rewardState)
	{
		// Drops the first 8 characters of the skill code to form the icon name.
		GOHelper.SetIcon(img_EffectIcon, _skillCode.Remove(0, 8));

		// 보상획득 가능
		if (_rewardState == 1 || (_rewardState == 2 && rewardRemainTime <= 0))
		{
			btn_EffectBtn.enabled = true;
			btn_EffectBtn.GetComponent<Animator>().enabled = true;
			pb_EffectGauge.value = 1;
			txt_EffectGet.gameObject.SetActive(true);
			txt_EffectTime.gameObject.SetActive(false);
			
			obj_EffectComplete.SetActive(true);
		}
		else
		{
			btn_EffectBtn.enabled = false;
			btn_EffectBtn.GetComponent<Animator>().enabled = false;
			obj_EffectComplete.SetActive(false);

			// 기본 상태
			if (_rewardState == 0)
			{
				txt_EffectGet.gameObject.SetActive(false);
				txt_EffectTime.gameObject.SetActive(false);
				pb_EffectGauge.value = 0;

			}
			// 타이머 돈다
			else
			{
				txt_EffectGet.gameObject.SetActive(false);
				txt_EffectTime.gameObject.SetActive(true);		

				// State 2 with time left starts the countdown.
				StartCoroutine(Cor_EffectTimer());
			}
		}	
	}

	IEnumerator Cor_EffectTimer()
	{
		// Decrements before the first wait, so the display updates at once and then every second.
		while(rewardRemainTime > 0)
		{
			rewardRemainTime -= 1;
			Set_EffectTimer();
			
			if (rewardRemainTime <= 0)
			{
				btn_EffectBtn.enabled = true;
				btn_EffectBtn.GetComponent<Animator>().enabled = true;
				txt_EffectGet.gameObject.SetActive(true);
				txt_EffectTime.gameObject.SetActive(false);
				
				obj_EffectComplete.SetActive(true);
			}
			
			yield return new WaitForSeconds(1.0f);
		}
	}

	void Set_EffectTimer()
	{
		// Fraction of the interval that has passed; for example, interval 3600 and remaining 900
		// give (3600-900)/3600 = 0.75.
		pb_EffectGauge.value = (1.0f * (rewardintervalTime - rewardRemainTime)) / rewardintervalTime;
		txt_EffectTime.text = GOHelper.GetTimeString(rewardRemainTime);
	}

	// 리워드 획득 처리
	public void Clicked_Reward()
	{
		ToS_buddysetreward sendData = new ToS_buddysetreward();
		sendData.sets = new List<string>();
		sendData.sets.Add( setId );
        
		// The callback acts only if the set exists in the local collection list. It marks the set
		// as timing with a full interval from now, redraws this entry and opens the gift popup.
		Singleton<NetworkManager>.instance.sendPacket(sendData, (ToC_Base _res) =>
        {
            if(CharacterSceneManager.characterList.list_Collection.ContainsKey(setId))
            {
		        CollectionData ownData = CharacterSceneManager.characterList.list_Collection[setId];

                ownData.rwdState = 2;
                ownData.rmnTime = ownData.rwdInterval;
                ownData.updTime = GOHelper.GetUnixTimeAtNow();
                this.Set_CollcectionInfo(index, CharacterSceneManager.characterList.list_TargetCollection[index], ownData);

                CharacterSceneManager.characterList.Set_NewCollectingBadge();
                SetEffectData setEffect = MasterData.instance.setEffectData[setId];
                var popup = Singleton<PopupManager>.instance.Open<PopupGiftBox>();
                popup.initGiftBoxPopup(ownData.skillCode.Remove(0, 8), ownData.rwdCount);
            }
        });
	}
}
