/*
 * Prepares the loading popup. Init resets the progress bar, picks a random tip for the episode
 * after the user's highest and spawns a randomly chosen character under characterPos. It then
 * instantiates that tip's prefab from Resources under tipParent, with its Sub_Label set to the tip
 * code. SetProgressValue then moves the bar.
 */
using UnityEngine;
using System.Collections.Generic;
using Spine;
using Spine.Unity;

public class PopupLoading : MonoBehaviour {
	
	public Transform characterPos;
	public UIProgressBar progress;
	public Transform tipParent;
	public GameObject charObj = null;// 캐릭터 오브젝트
	public string currentCharName = null;

	public string charcode = "Empty";
	private GameObject tipObj = null;


	public void Init() {
		// 프로그레스바 셋팅
		this.SetProgressValue(0.0f);

		// 팁 설정
		List<TipData> tipDatas = MasterData.instance.getTipData (GlobalDataManager.UserData.userMaxEpisode + 1);

		// With no tips, Init stops here, so the character and tip from a previous Init are left as
		// they were.
		if (tipDatas == null || tipDatas.Count <= 0)
			return;

		int random = UnityEngine.Random.Range (0, tipDatas.Count);
		TipData tipData = tipDatas [random];

		// 캐릭터 설정
		int charCount = 7; // 루비를 제외한 무수 캐릭터 개수.
		// Integer Random.Range excludes the maximum, so names run from C_Move_0 to C_Move_6.
		int randomChar = UnityEngine.Random.Range(0, charCount);
		string charName = string.Format("C_Move_{0}", randomChar);

		// A new character is spawned only when the pick differs from the current one, and the old
		// one is destroyed first.
		if (this.currentCharName != charName) {
			if (this.charObj != null) {
				Destroy (this.charObj);
			}
			this.currentCharName = charName;

			SkeletonAnimation obj = GOHelper.InstantiateCharacterForLoadingPopup(charName, this.characterPos, new Vector3(0,-10,0), Vector3.one, SPINE_SORTORDER.LOADING_SORTORDER);
			this.charObj = obj.gameObject;
		}



		// 팁 로딩
		GameObject orgTipPrefab = Resources.Load<GameObject>(string.Format("ForLoadingPopup/{0}", tipData.tipcode));
		// Each Init instantiates a new tip under tipParent; the tip from the previous Init is removed first.
		if (this.tipObj != null) {
			Destroy (this.tipObj);
		}
		GameObject selectTip = Instantiate(orgTipPrefab, tipParent);
		this.tipObj = selectTip;
		selectTip.SetActive(true);
		GOHelper.setLayerRecursive(selectTip, LayerMask.NameToLayer("PopupLayer"));

		Transform tipTransform = selectTip.transform;

		Transform subLabelTm = tipTransform.Find("Sub_Label");

		// Without a Sub_Label child, the error is logged and forceHighQuality is skipped.
		if (subLabelTm == null) {
			Debug.LogError("sub label transform is null. random : " + random + " show data : " + tipData);
			return;
		}
		BTLabel labelTest = subLabelTm.GetComponent<BTLabel>();
		labelTest.text = tipData.tipcode;
		
		
		
		
		// 퀄리티 조절 설정.
		SetQualitySelectType.forceHighQuality(this.transform);

	}


	/// <summary>
	/// Activates each child of parent whose name equals the tip code and deactivates the rest.
	/// Returns the last match, or null when none matches.
	/// </summary>
	public Transform setChildActive(Transform parent, TipData showData) {
		int childCount = parent.childCount;

		Transform rTransform = null;
		for (int idx = 0; idx < childCount; ++idx) {
			Transform childTransform = parent.GetChild(idx);
			
			if(childTransform.name == showData.tipcode) {
				childTransform.gameObject.SetActive(true);
				rTransform = childTransform;
			}
			else {
				childTransform.gameObject.SetActive(false);
			}
		}

		return rTransform;
	}



	// 프로그레스바 갱신함수
	public void SetProgressValue(float _value)
	{
		this.progress.value = _value;		
	}
}
