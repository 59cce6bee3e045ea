/*
 * Runs a character panel with two tabs: the player's buddies and the collection set effects. On
 * start it either calls Init directly or first loads master data and logs in as a guest or through
 * Facebook, then calls Init. Init asks the server for the buddy scene data, rebuilds list_Buddy
 * and list_Collection, and refreshes the badge, the featured character, the tab and the toggle.
 * The tab, the total/own toggles and the sort type are fields that filter master data into
 * list_TargetBuddy or list_TargetCollection, order it, and set the UITableView cell count.
 * UpdateCellForBuddy and UpdateCellForCollection then fill one cell by index from those lists.
 * Button handlers change the fields and rerun the matching rebuild, and the limit-break, gacha and
 * all-collection flows call Init(false) or Set_CollectionListData when they finish.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Spine.Unity;

public class PanelCharacterList : MonoBehaviour 
{
	#region 변수
	/// <summary>
	/// Set_Tab reads this: MyBuddy shows tb_Buddy with the sort controls, and BuddyList shows
	/// tb_Collection with obj_OnceLook instead.
	/// </summary>
	public enum CharacterTableType
	{
		MyBuddy,			// 현재 영입된 버디 리스트
		BuddyList			// 전체 버디 리스트
	}
	/// <summary>
	/// Show_SortList uses the numeric values as indices into list_SortTypeTxt, and
	/// Sort_CharacterList appends the names to "BUDDY_SORT_", so the order and names must match
	/// both.
	/// </summary>
	private enum CharacterSortType
	{
		LATEST,				// 최신 순
		GRADE,				// 등급 순
		LEVEL				// 레벨 순
	}
	/// <summary>
	/// The buddy list and the collection list each keep their own value (charDataType and
	/// collectDataType), and Set_Toggle shows whichever one belongs to the current tab.
	/// </summary>
	private enum CharacterDataType
	{
		TOTAL,				// 전체
		OWN					// 보유
	}
	
	[SerializeField] public BTLabel txt_TabMyBuddy;
	[SerializeField] public UISprite img_TabMyBuddyBg;
	[SerializeField] public BTLabel txt_TabBuddyList;
	[SerializeField] public UISprite img_TabBuddyListBg;
	[SerializeField] public BadgeEvent obj_BadgeSetEffect;
	[SerializeField] public GameObject obj_MyChaInfo;
	[SerializeField] public GameObject obj_MyChaPos;
	[SerializeField] public SkeletonAnimation spine_MyCha;
	[SerializeField] public BTLabel txt_Star;
	[SerializeField] public BTLabel txt_Name;
	[SerializeField] public BTLabel txt_Lv;
	[SerializeField] public BTLabel txt_Exp;
	[SerializeField] public UIProgressBar pb_ExpGauge;
	[SerializeField] public BTLabel txt_Score;
	[SerializeField] public BTLabel txt_Skill;
	[SerializeField] public GameObject obj_LevelLook;
	[SerializeField] public UISprite img_ToggleTotal;
	[SerializeField] public UISprite img_ToggleOwn;
	[SerializeField] public GameObject obj_SortList;
	[SerializeField] public TweenPosition tp_SortList;
	[SerializeField] public BTLabel txt_SortList;
	[SerializeField] public BTLabel[] list_SortTypeTxt;
	[SerializeField] public BoxCollider[] list_SortTypeBtn;
	[SerializeField] public GameObject obj_OnceLook;
	[SerializeField] public CharacterSelectItem obj_BuddySelectItem;
	[SerializeField] public CharacterItem obj_BuddySelectedItem;
	[SerializeField] public UITableView tb_Buddy;
	[SerializeField] public UITableView tb_Collection;
	/// <summary>
	/// Tab applied by the next Init(true). Awake overwrites it from InterSceneData "tabType", which
	/// must hold a boxed CharacterTableType or the unboxing cast throws.
	/// </summary>
	private CharacterTableType reservedTab = CharacterTableType.MyBuddy;
	/// <summary>
	/// Keyed by charCode and refilled on every Init response. Dictionary.Add throws if the response
	/// repeats a charCode.
	/// </summary>
	public Dictionary<string, CharacterData> list_Buddy = new Dictionary<string, CharacterData>();				// 보유 중인 버디
	/// <summary>
	/// Keyed by setId, refilled the same way as list_Buddy.
	/// </summary>
	public Dictionary<string, CollectionData> list_Collection = new Dictionary<string, CollectionData>();		// 보유 중인 컬렉션
	public List<CharInfoData> list_TargetBuddy = new List<CharInfoData>();										// 표시 할 버디
	public List<SetEffectData> list_TargetCollection = new List<SetEffectData>();								// 표시 할 컬렉션

	/// <summary>
	/// True while the sort-list tween plays. Every sort click handler returns early while it is
	/// set, and OnFinishedSortList clears it.
	/// </summary>
	private bool b_TweenSortList = false;
	/// <summary>
	/// Requested open state of the sort list. OnFinishedSortList copies it onto the sort-type
	/// colliders once the tween ends.
	/// </summary>
	private bool b_OpenSortList = false;

	CharacterSortType sortType = CharacterSortType.LATEST;
	CharacterTableType tableType = CharacterTableType.MyBuddy;
	CharacterDataType charDataType = CharacterDataType.TOTAL;
	CharacterDataType collectDataType = CharacterDataType.TOTAL;
	#endregion

	#region 레거시 코드
	void Awake()
	{
		System.Object tabType = InterSceneData.getData("tabType");
		if(tabType != null)
		{
			reservedTab = (CharacterTableType)tabType;
		}

		// The character sound import and the looping BGM are deferred until the loading popup
		// closes.
		Singleton<SceneManager>.instance.setLoadingPopupClose(delegate ()
		{
			Singleton<SoundManager>.instance.importCharacterSceneSound();
			Singleton<SoundManager>.instance.PlayBGM("bgm_character", true, false);
		});
	}

	void Start ()
	{
		CharacterSceneManager.InitCharacterManager();

		// The handler clears itself before calling Clicked_Back, so a second escape press cannot
		// start another scene change.
		Singleton<PopupManager>.instance.onEscapeAction = delegate ()
		{
			Singleton<PopupManager>.instance.onEscapeAction = null;
			Clicked_Back();
		};

		// When the title login flag or the Facebook login flag is set, Init runs at once.
		// Otherwise PreLoad loads master data and logs in first, and its callbacks call
		// Init(true).
		if(Singleton<UIManager>.instance.b_TitleLogin)
		{
			Init(true);
		}
		else
		{
			if(SocialFacebook.b_Logined == true)
			{
				Init(true);
			}
			else
			{
				StartCoroutine(PreLoad());
			}
		}
	}
	#endregion

	#region 함수

	/// <summary>
	/// With initFlag true it restores reservedTab, LATEST sorting and TOTAL for both toggles. With
	/// false, as used after a limit break or gacha, it keeps the user's choices and only reloads
	/// data. All UI work happens inside the response callback, after the server replies.
	/// </summary>
	public void Init(bool initFlag = true)
	{
		// 최초 기동에 true
		if(initFlag)
		{
			tableType = reservedTab;
			sortType = CharacterSortType.LATEST;
			charDataType = CharacterDataType.TOTAL;
			collectDataType = CharacterDataType.TOTAL;
		}

		ToS_mybuddyscene tos = new ToS_mybuddyscene();
		Singleton<NetworkManager>.instance.sendPacket(tos, (res) =>
		{
			ToC_mybuddyscene toc = res as ToC_mybuddyscene;

			// Both dictionaries are cleared before refilling, so entries missing from the response
			// disappear from the panel.
			list_Buddy.Clear();
			foreach(CharacterData characterData in toc.myBuddy)
			{
				list_Buddy.Add(characterData.charCode, characterData);
			}

			list_Collection.Clear();
			foreach(CollectionData collectionData in toc.collection)
			{
				// Mark 클라이언트 시간 기준으로 변경
				collectionData.updTime = GOHelper.GetUnixTimeAtNow();

				list_Collection.Add(collectionData.setId, collectionData);
			}

			// 컬렉션 배지 위치 변경
			obj_BadgeSetEffect.Set_Depth(10);
			obj_BadgeSetEffect.Set_Position(new Vector3(162f, -316f, 0f));

			// NEW 적용상태 배지 갱신
			Set_NewCollectingBadge();

			// 보유 중인 애장 버디 갱신
			Set_MyCha();

			// 일반/컬렉션 갱신
			Set_Tab();

			// 보유/전체 갱신
			Set_Toggle();

			// A default of -1 means the key "t3char" was never written. The tutorial coroutine
			// starts and the key is set to 1, so later Init calls skip it.
			int flag = PlayerPrefs.GetInt("t3char", -1);
			if(flag == -1)
			{
				//튜토리얼 캐릭터 씬 팝업
				StartCoroutine(ShowTutorial());
				PlayerPrefs.SetInt("t3char", 1);
			}

			// The loading popup closes only after the response has been applied to the UI.
			Singleton<SceneManager>.instance.closeLoadingPopup();
		});
	}

	//로그인 프리로드
	IEnumerator PreLoad()
	{
		// The coroutine waits on the master data load. Its callback logs in through Facebook
		// (RequestSNSLogin with type 2) or as a guest, and each path ends with Init(true).
		yield return MasterData.instance.loadMasterdata(delegate(bool isSuccess)
		{
			if(Singleton<UIManager>.instance.loginType == LOGINTYPE.FACEBOOK)
			{
				Singleton<SocialFacebook>.instance.InitFaceBook(delegate ()
				{
					RequestSNSLogin(2, delegate ()
					{
						Init(true);	
					});
				});
			}
			else
			{
				RequestGuestLogin(delegate ()
				{
					Init(true);
				});
			}
		});
	}

	/// <summary>
	/// Shows the NEW badge when at least one collection has rwdState 1. The loop breaks at the
	/// first match, so updTime is refreshed only for the entries visited before it.
	/// </summary>
	public void Set_NewCollectingBadge()
	{
		bool flag = false;
		foreach(KeyValuePair<string, CollectionData> tPair in list_Collection)
		{
			// Mark 클라이언트 시간 기준으로 변경
			tPair.Value.updTime = GOHelper.GetUnixTimeAtNow();

			if(tPair.Value.rwdState == 1)
			{
				flag = true;
				break;
			}
		}

		if(flag)
			obj_BadgeSetEffect.Set_Badge(GoodsBadgeType.NEW);
		else
			obj_BadgeSetEffect.Set_Badge(GoodsBadgeType.NONE);
	}

	public void Set_MyCha()
	{
		// The featured character is the entry for GlobalDataManager.UserData.userCharCode. If the
		// player does not own it, the else branch hides the info block.
		if(list_Buddy.ContainsKey(GlobalDataManager.UserData.userCharCode))
		{
			// 기존 캐릭터 리소스가 사라지지 않아 완전 삭제
			if(spine_MyCha != null)
			{
				// The previous Spine object is destroyed before a new one is instantiated, so
				// repeated refreshes (for example after a limit break) don't stack character
				// models.
				Destroy(spine_MyCha.gameObject);
			   	spine_MyCha = null;
			}

			obj_MyChaInfo.SetActive(true);

			CharacterData tempData = list_Buddy[GlobalDataManager.UserData.userCharCode];
			// Level comes from exp and tier. The cap comes from tier and breakCount, and
			// gradeLimitCount is the tier's limit on the number of breaks.
			int level = MasterData.instance.getLevel(tempData.exp, tempData.tierNo);				// 레벨
			int maxLv = MasterData.instance.getMaxLv(tempData.tierNo, tempData.breakCount);			// 최대 레벨
			int gradeLimitCount = MasterData.instance.GetCharGradeData(tempData.tierNo).limitcount;	// 최대 등급의 돌파 횟수


			// 캐릭터 리소스 변경
			spine_MyCha = GOHelper.InstantiateCharacter(tempData.charCode, obj_MyChaPos.transform.parent, obj_MyChaPos.transform.localPosition, new Vector3(0.5f, 0.5f, 1f), 105);

			// 버디 정보 갱신
			txt_Star.text = tempData.tierNo.ToString();
			txt_Name.text = tempData.charCode;
			MasterData.instance.setSkillData(txt_Skill, tempData.charCode, tempData.breakCount);


			// 경험치 정보 갱신
			// 돌파 가능 레벨 오버했을 때 경험치 100%로 표시, 돌파 최대 초과 일 경우 경험치 MAX로 표시
			obj_LevelLook.SetActive(false);
			// The colors are reset on every call, because only the limit-break branch below
			// changes them.
			txt_Exp.color = new Color(1f, 1f, 1f, 1f);
			txt_Exp.effectColor = new Color(120f/255f, 5f/255f, 5f/255f);
			// Example: level 45 with maxLv 40 takes this branch. The level label and score use the
			// stored tempData.level, not the computed level. If breakCount equals gradeLimitCount
			// the max string is shown. Otherwise obj_LevelLook appears with a full gauge and
			// recolored "<<" text.
			if(level > maxLv)
			{
				// 레벨 정보 갱신
				txt_Lv.Format("COM_LV", tempData.level);
				txt_Score.text = string.Format("{0:F1}%", PopupGameStart.computeSkillScoreBonus(tempData.tierNo, tempData.level));

				if(tempData.breakCount == gradeLimitCount)				// 최대 돌파 횟수일 경우
				{
					txt_Exp.text = MasterData.instance.getString("BUDDY_LEVEL_MAX2");
					pb_ExpGauge.value = 1;
				}
				else													// 풀 돌파 가능
				{
					obj_LevelLook.SetActive(true);
					txt_Exp.text = string.Format("<<  {0:P0}", 1f);
					txt_Exp.color = new Color(200f/255f, 60f/255f, 25f/255f);
					txt_Exp.effectColor = new Color(252f/255f, 248f/255f, 112f/255f);
					pb_ExpGauge.value = 1;
				}
			}
			else
			{	
				// 레벨 정보 갱신
				txt_Lv.Format("COM_LV", level);
				txt_Score.text = string.Format("{0:F1}%", PopupGameStart.computeSkillScoreBonus(tempData.tierNo, level));
				float exp = MasterData.instance.getCurrentExpRatio(tempData.exp, tempData.tierNo);
				txt_Exp.text = string.Format("{0:P0}", exp);
				pb_ExpGauge.value = exp;
			}
		}
		else
		{
			// 보유 버디 카드가 존재하지 않을 경우
			obj_MyChaInfo.SetActive(false);
		}
	}

	/// <summary>
	/// Rebuilds and sorts the list for the chosen tab. On the buddy tab it also hides the selection
	/// overlay and drops the selected item, because the rebuilt cells may no longer match it.
	/// </summary>
	void Set_Tab()
	{
		if(tableType == CharacterTableType.MyBuddy)			// 일반
		{
			img_TabMyBuddyBg.spriteName = "tap_L_on";
			img_TabBuddyListBg.spriteName = "tap_R_off";
			txt_TabMyBuddy.color = new Color(252f/255f, 219f/255f, 61f/255f);
			txt_TabBuddyList.color = new Color(179f/255f, 210f/255f, 241f/255f);
			tb_Buddy.gameObject.SetActive(true);
			tb_Collection.gameObject.SetActive(false);
			obj_SortList.SetActive(true);
			obj_OnceLook.SetActive(false);

			Set_CharacterListData();
			Sort_CharacterList();

			obj_BuddySelectItem.gameObject.SetActive(false);
			obj_BuddySelectedItem = null;
		}
		else												// 컬렉션
		{
			img_TabMyBuddyBg.spriteName = "tap_L_off";
			img_TabBuddyListBg.spriteName = "tap_R_on";
			txt_TabMyBuddy.color = new Color(179f/255f, 210f/255f, 241f/255f);
			txt_TabBuddyList.color = new Color(252f/255f, 219f/255f, 61f/255f);
			tb_Buddy.gameObject.SetActive(false);
			tb_Collection.gameObject.SetActive(true);
			obj_SortList.SetActive(false);
			obj_OnceLook.SetActive(true);

			Set_CollectionListData();
			Sort_CollectionList();
		}

		Set_Toggle();
	}

	void Set_Toggle()
	{
		// Example: on the BuddyList tab with collectDataType OWN, img_ToggleOwn is shown even when
		// charDataType is TOTAL.
		if((tableType == CharacterTableType.MyBuddy ? charDataType : collectDataType) == CharacterDataType.TOTAL)
		{
			img_ToggleTotal.gameObject.SetActive(true);
			img_ToggleOwn.gameObject.SetActive(false);
		}
		else
		{
			img_ToggleTotal.gameObject.SetActive(false);
			img_ToggleOwn.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Sort_CollectionList first orders the list that getSetEffectData returns, and that list is
	/// then read here. TOTAL copies every entry, and OWN keeps only setids present in
	/// list_Collection. The cell count is set and focus goes back to the first cell.
	/// </summary>
	void Set_CollectionListData()
	{
		Sort_CollectionList();
		list_TargetCollection.Clear();
		
		if(collectDataType == CharacterDataType.TOTAL)
			list_TargetCollection.AddRange(MasterData.instance.getSetEffectData());
		else
		{
			foreach (SetEffectData tData in MasterData.instance.getSetEffectData())
			{
				if(list_Collection.ContainsKey(tData.setid))
				{
					list_TargetCollection.Add(tData);
				}
			}
		}

		tb_Collection.SetCellCount(list_TargetCollection.Count);
		tb_Collection.SetFocusCellItemIndex(0);
	}

	/// <summary>
	/// Only master entries with active == 1 are kept, and OWN also requires the charcode in
	/// list_Buddy. This method neither sorts nor resizes the table, so every caller follows it with
	/// Sort_CharacterList.
	/// </summary>
	void Set_CharacterListData()
	{
		list_TargetBuddy.Clear();

		if(charDataType == CharacterDataType.TOTAL)
		{// 전체
			foreach(CharInfoData tData in MasterData.instance.GetCharInfoDataList())
			{
				if(tData.active == 1)
					list_TargetBuddy.Add(tData);
			}
		}
		else
		{// 보유
			foreach(CharInfoData tData in MasterData.instance.GetCharInfoDataList())
			{
				if(tData.active == 1 && list_Buddy.ContainsKey(tData.charcode))
				{
					list_TargetBuddy.Add(tData);
				}
			}
		}
	}

	void Sort_CharacterList()
	{
		// The label text is the key built from the enum name, for example GRADE gives
		// "BUDDY_SORT_GRADE".
		txt_SortList.text = "BUDDY_SORT_" + sortType.ToString();

		switch(sortType)
		{
		case CharacterSortType.LATEST:
			// 내림차순(최신 획득 순) 정렬
			Sort_CharacterListOrderByLatest();
			break;

		case CharacterSortType.GRADE:
			// 내림차순(높은 등급 순) 정렬
			Sort_CharacterListOrderByGrade();
			break;

		case CharacterSortType.LEVEL:
			// 내림차순(높은 레벨 순) 정렬
			Sort_CharacterListOrderByLevel();
			break;
		}

		// The cell count is set after sorting, so cell index i shows list_TargetBuddy[i] in sorted
		// order.
		tb_Buddy.SetCellCount(list_TargetBuddy.Count);
		tb_Buddy.SetFocusCellItemIndex(0);
	}

	/// <summary>
	/// 내림차순(최신 획득 순) 정렬
	/// </summary>
	private void Sort_CharacterListOrderByLatest()
	{
		// Owned buddies come before unowned ones. Owned ones are ordered by acqTime, newest first,
		// and unowned ones by master tier, highest first. Example: owned acqTime 300, owned
		// acqTime 100, unowned tier 5, unowned tier 3 sort in that order.
		list_TargetBuddy.Sort(delegate(CharInfoData a, CharInfoData b)
		{
			if(!list_Buddy.ContainsKey(a.charcode))						// 첫번째 보유 x
			{
				if(!list_Buddy.ContainsKey(b.charcode))					// 첫번째 보유 x, 두번째 보유 x
				{
					if(a.tier > b.tier)										// 내림차순
						return -1;
					else if(a.tier == b.tier)
						return 0;
					else
						return 1;
				}
				else													// 첫번째 보유 x, 두번째 보유 o
					return 1;											// "오름차순"
			}
			else														// 첫번째 보유 o
			{
				CharacterData aData = list_Buddy[a.charcode];
				if(!list_Buddy.ContainsKey(b.charcode))					// 첫번째 보유 o, 두번째 보유 x
					return -1;											// 내림차순

				else													// 첫번째 보유 o, 두번째 보유 o
				{
					if(aData.acqTime > list_Buddy[b.charcode].acqTime)			// 내림차순
						return -1;
					else if(aData.acqTime < list_Buddy[b.charcode].acqTime)
						return 1;
					else
						return 0;
				}
			}
		});
	}

	/// <summary>
	/// 내림차순(높은 등급 순) 정렬
	/// </summary>
	private void Sort_CharacterListOrderByGrade()
	{
		// Orders by master tier only, highest first, and ignores ownership. List.Sort is unstable,
		// so buddies of equal tier may end up in any order.
		list_TargetBuddy.Sort(delegate(CharInfoData a, CharInfoData b)
		{
			if(a.tier > b.tier)										// 내림차순
				return -1;
			else if(a.tier < b.tier)
				return 1;
			else
				return 0;
		});
	}

	/// <summary>
	/// 내림차순(높은 레벨 순) 정렬
	/// </summary>
	private void Sort_CharacterListOrderByLevel()
	{
		// Owned buddies come first and are ordered by exp, highest first, while unowned ones are
		// ordered by tier, as in the LATEST sort. Example: exp 500 goes before exp 200. With equal
		// exp, the charcode that CompareTo ranks greater goes first, so "b" precedes "a".
		list_TargetBuddy.Sort(delegate(CharInfoData a, CharInfoData b)
		{
			if(!list_Buddy.ContainsKey(a.charcode))								// 첫번째 보유 x
			{
				if(!list_Buddy.ContainsKey(b.charcode))							// 첫번째 보유 x, 두번째 보유 x
				{
					if(a.tier > b.tier)									// 내림차순
						return -1;
					else if(a.tier == b.tier)
						return 0;
					else
						return 1;
				}
				else													// 첫번째 보유 x, 두번째 보유 o
					return 1;											// "오름차순"
			}
			else														// 첫번째 보유 o
			{
				CharacterData aData = list_Buddy[a.charcode];
				if(!list_Buddy.ContainsKey(b.charcode))					// 첫번째 보유 o, 두번째 보유 x
					return -1;											// 내림차순

				else													// 첫번째 보유 o, 두번째 보유 o
				{
					if(aData.exp > list_Buddy[b.charcode].exp)			// 내림차순
						return -1;
					else if(aData.exp < list_Buddy[b.charcode].exp)
						return 1;
					else
					{
						if(a.charcode.CompareTo(b.charcode) > 0)
							return -1;
					}

					return 1;
				}
			}
		});
	}

	void Sort_CollectionList()
	{
		// Sorts the list returned by MasterData, not list_TargetCollection. Owned sets come first,
		// grouped as rwdState 1, then 2, then any other state, each group ordered by tierNo
		// descending. Unowned sets follow, ordered by master tier descending. Example: an owned
		// set with state 2 and tierNo 5 sorts after an owned set with state 1 and tierNo 1.
		MasterData.instance.getSetEffectData().Sort(delegate(SetEffectData a, SetEffectData b)
		{
			CollectionData aData = null;
			CollectionData bData = null;
			if(list_Collection.ContainsKey(a.setid))
				aData = list_Collection[a.setid];
			if(list_Collection.ContainsKey(b.setid))
				bData = list_Collection[b.setid];

			if(aData != null && bData != null)
			{
				if(aData.rwdState == 1 && bData.rwdState == 1)		// 보상 버프 상태일 경우
				{
					if(aData.tierNo > bData.tierNo)					// 높은 등급 버프 순
						return -1;
					else if(aData.tierNo == bData.tierNo)
						return 0;
					else
						return 1;
				}
				else if(aData.rwdState == 1)						// 첫번째 보상 버프 상태일 경우
					return -1;
				else if(bData.rwdState == 1)						// 두번째 보상 버프 상태일 경우
					return 1;
				else if(aData.rwdState == 2 && bData.rwdState == 2)	// 적용 버프 상태일 경우
				{
					if(aData.tierNo > bData.tierNo)					// 높은 등급 버프 순
						return -1;
					else if(aData.tierNo == bData.tierNo)
						return 0;
					else
						return 1;
				}
				else if(aData.rwdState == 2)						// 첫번째 적용 버프 상태일 경우
					return -1;
				else if(bData.rwdState == 2)						// 두번째 적용 버프 상태일 경우
					return 1;
				else												// 둘 모두 미획득일 경우
				{
					if(aData.tierNo > bData.tierNo)					// 높은 등급 버프 순
						return -1;
					else if(aData.tierNo == bData.tierNo)
						return 0;
					else
						return 1;
				}
			}
			else if(aData != null)									// 첫번째 버프만 획득일 경우
				return -1;
			else if(bData != null)									// 두번째 버프만 획득일 경우
				return 1;
			else													// 1, 2 모두 미획득일 경우 
			{
				if(a.tier > b.tier)									// 레벨 높은 버프 순
					return -1;
				else if(a.tier == b.tier)
					return 0;
				else
					return 1;
			}
		});
	}

  	void Show_SortList()
	{
		// The busy flag stays set until OnFinishedSortList, so clicks arriving mid-slide are
		// ignored.
		b_TweenSortList = true;

		// 타이틀 색상 설정
		for(int i = 0; i < list_SortTypeTxt.Length; i++)
		{
			// The label whose index equals (int)sortType is highlighted, for example index 1 for
			// GRADE, and the others turn white.
			if(i == (int)sortType)
				list_SortTypeTxt[i].color = new Color(1f, 215f/255f, 55f/255f);
			else
				list_SortTypeTxt[i].color = new Color(1, 1, 1);
		}

		// 열기 트윈 실행
		tp_SortList.from = new Vector3(0f, 154f);
		tp_SortList.to = new Vector3(0f, 0f);
		tp_SortList.enabled = true;
		// ResetToBeginning restarts the tween from 'from', so it replays even after finishing.
		// This one slides the list from y 154 to 0.
		tp_SortList.ResetToBeginning();
	}

	void Hide_SortList()
	{
		b_TweenSortList = true;

		// 닫기 트윈 실행
		tp_SortList.from = new Vector3(0f, 0f);
		// This is the reverse slide, from y 0 back to y 154.
		tp_SortList.to = new Vector3(0f, 154f);
		tp_SortList.enabled = true;
		tp_SortList.ResetToBeginning();
	}

	public void OnFinishedSortList()
	{
		// The sort-type colliders are enabled only when the list ended open, so the hidden list
		// cannot take taps.
		b_TweenSortList = false;
		for( int i = 0 ; i < list_SortTypeBtn.Length ; ++i )
		{
			list_SortTypeBtn[i].enabled = b_OpenSortList;
		}
	}

	
	public IEnumerator ShowTutorial()
	{
		/*
		** 뒤로가기 disable
		*/
		Singleton<PopupManager>.instance.disableEscapeKey++;
		Singleton<PopupManager>.instance.enableFrontGuard();
		yield return new WaitForSeconds(0.3f);
		Singleton<PopupManager>.instance.enableFrontGuard(false);

		string path = string.Format("Prefabs/TutorialType3/Character/");
		GameObject prefab = Resources.Load("Prefabs/Popup/TextureScroller") as GameObject;
		GameObject obj = Singleton<ResourceManager>.instance.Instantiate(prefab, Singleton<PopupManager>.instance.transform);
		GOHelper.setLayerRecursive(obj, LayerMask.NameToLayer("PopupLayer"));
		TextureScroller ts = obj.GetComponent<TextureScroller>();
		// Every prefab under this Resources path becomes one page. The array entries are replaced
		// in place by their instances, which keep the prefab names.
		GameObject[] objs = Resources.LoadAll<GameObject>(path);
		for(int i = 0; i < objs.Length; i++)
		{
			prefab = objs[i];
			objs[i] = Singleton<ResourceManager>.instance.Instantiate(prefab, ts.transform);
			objs[i].name = prefab.name;
		}
		ts.initObjs(objs);
		ts.closeAction = delegate()
		{
			/*
			** 뒤로가기 enable
			*/
			Singleton<PopupManager>.instance.disableEscapeKey--;
		};
	}

	public void UpdateCellForBuddy( int index, GameObject obj )
	{
		// Indexes past the end of the list are ignored. Unowned buddies get a null CharacterData,
		// and the selection callback is registered again on every refresh of the cell.
		if( index < list_TargetBuddy.Count )
		{
			CharacterItem script = obj.GetComponent<CharacterItem>();
			if( script != null )
			{
				// 캐릭터 선택 이벤트 콜백 등록
				script.Set_CallBack(CallBackSelectedCharacter);

				// 캐릭터 리소드 데이터 전달
				CharacterData charData = null;
				if(list_Buddy.ContainsKey(list_TargetBuddy[index].charcode))
					charData = list_Buddy[list_TargetBuddy[index].charcode];
				
				script.Set_CharacterInfo(index, list_TargetBuddy[index], charData);
			}
		}
	}

	public void UpdateCellForCollection( int index, GameObject obj )
	{
		if( index < list_TargetCollection.Count )
		{
			CollectionItem script = obj.GetComponent<CollectionItem>();
			if( script != null )
			{
				// The CollectionData stays null when the set is not owned.
				CollectionData tCollectionData = null;
				if(list_Collection.ContainsKey(list_TargetCollection[index].setid))
					tCollectionData = list_Collection[list_TargetCollection[index].setid];
				script.Set_CollcectionInfo(index, list_TargetCollection[index], tCollectionData);
			}
		}
	}
	#endregion

	#region 버튼 이벤트 함수
	public void Clicked_Tutorial()
	{
		StartCoroutine(ShowTutorial());
	}

	public void Clicked_Back()
	{
		StartCoroutine(Cor_ClickedBack());
	}
	IEnumerator Cor_ClickedBack()
	{
		// Input is blocked for 0.3 seconds before the scene switches to "Episode".
		Singleton<PopupManager>.instance.enableFrontGuard();
		yield return new WaitForSeconds(0.3f);
		Singleton<PopupManager>.instance.enableFrontGuard(false);

		Singleton<SceneManager>.instance.ChangeScene("Episode");
	}

	public void Clicked_LookLv()
	{
		if(list_Buddy.ContainsKey(GlobalDataManager.UserData.userCharCode))
		{
			CharacterData myData = list_Buddy[GlobalDataManager.UserData.userCharCode];

			// 캐릭터 돌파를 클릭했을 때 SystemPopup을 열 경우 돌파 연출이 펼쳐지고 마지막 돌파 된 카드는 나오지 않았던 버그를 해결하기 위해
			// Init 시점과 Show 시점을 분리
			PopupSystem charBreak = Singleton<PopupManager>.instance.Open<PopupSystem>();
			charBreak.Init(SYSTEMPOPUP_TYPE.CHARACTERBREAK,false,0,null,delegate(GameObject obj)
			{
				// The cost is for the next break, so breakCount 2 looks up the cost of break 3. If
				// the player lacks coins, the break popup is hidden and a cash popup leads to the
				// coin shop.
				int breakCost = MasterData.instance.GetCharGradeData(myData.tierNo).GetBreakCost(myData.breakCount + 1);
				if(GlobalDataManager.UserData.userCoin < breakCost)
				{
					charBreak.gameObject.SetActive(false);

					// 코인 부족
					PopupSystem goShop = Singleton<PopupManager>.instance.Open<PopupSystem>();
					goShop.Init(SYSTEMPOPUP_TYPE.INGAME_BUY_CASH, false, 0, null, delegate (GameObject shopObj)
					{
						// 코인 상점 그리드 아이템 리스트 가져오기
						MasterData.instance.GetListSellData("COIN");
						PopupGoods shop = Singleton<PopupManager>.instance.Open<PopupGoods>();
						shop.Init(GoodsTableType.COIN);
					});
					goShop.SetBuyCash("COIN");
				}
				else
				{
					ToS_limitbreakwithcoin tos = new ToS_limitbreakwithcoin();
					tos.charCode = myData.charCode;
					Singleton<NetworkManager>.instance.sendPacket(tos, (res) =>
					{
						ToC_limitbreakwithcoin toc = res as ToC_limitbreakwithcoin;
						// The indexer replaces the buddy entry with the server's updated data
						// before Set_MyCha redraws the featured character.
						list_Buddy[toc.myBuddy.charCode] = toc.myBuddy;
						Set_MyCha();
						// Init(false) re-fetches everything while keeping the current tab, sort
						// and toggles. The gacha popup then plays the break animation for the
						// returned buddy.
						CharacterSceneManager.characterList.Init(false);	
						PopupGacha popupGacha = Singleton<PopupManager>.instance.Open<PopupGacha>();
						popupGacha.SetGachaInfo(GachaAnimationType.BREAKCOIN , toc.myBuddy , true);
						popupGacha.b_GiftBoxReward = true;
						popupGacha.fromCoinBreak = true;
					});
				}
			});
			charBreak.SetCharacterBreak(myData);
		}
	}

	public void Clicked_TabMyBuddy()
	{
		// Either tab click only sets tableType, and Set_Tab rebuilds the whole view.
		tableType = CharacterTableType.MyBuddy;
		Set_Tab();
	}

	public void Clicked_TabBuddyList()
	{
		tableType = CharacterTableType.BuddyList;
		Set_Tab();
	}

	public void Clicked_ToggleTotal()
	{
		// The toggle changes only the filter of the current tab. The buddy path also closes the
		// selection overlay because the cells are rebuilt.
		if(tableType == CharacterTableType.MyBuddy)
		{
			charDataType = CharacterDataType.TOTAL;
			Set_CharacterListData();
			Sort_CharacterList();

			obj_BuddySelectItem.gameObject.SetActive(false);
			obj_BuddySelectedItem = null;
		}
		else
		{
			collectDataType = CharacterDataType.TOTAL;
			Set_CollectionListData();
			Sort_CollectionList();
		}

		Set_Toggle();
	}

	public void Clicked_ToggleOwn()
	{
		if(tableType == CharacterTableType.MyBuddy)
		{
			charDataType = CharacterDataType.OWN;
			Set_CharacterListData();
			Sort_CharacterList();

			obj_BuddySelectItem.gameObject.SetActive(false);
			obj_BuddySelectedItem = null;
		}
		else
		{
			collectDataType = CharacterDataType.OWN;
			Set_CollectionListData();
			Sort_CollectionList();
		}

		Set_Toggle();
	}

	public void Clicked_SortStart()
	{
		// Ignored while a tween runs. Otherwise it flips the requested state and slides the list
		// accordingly.
		if(b_TweenSortList)
			return;

		b_OpenSortList = !b_OpenSortList;
		if(b_OpenSortList)
			Show_SortList();
		else
			Hide_SortList();
	}

	public void Clicked_SortLatest()
	{
		if(b_TweenSortList)
			return;

		// Each sort choice closes the list, stores the type, and rebuilds from master data before
		// sorting.
		b_OpenSortList = false;
		sortType = CharacterSortType.LATEST;
		Hide_SortList();
		Set_CharacterListData();
		Sort_CharacterList();
	}

	public void Clicked_SortGrade()
	{
		if(b_TweenSortList)
			return;

		b_OpenSortList = false;
		sortType = CharacterSortType.GRADE;
		Hide_SortList();
		Set_CharacterListData();
		Sort_CharacterList();
	}

	public void Clicked_SortLevel()
	{
		if(b_TweenSortList)
			return;

		b_OpenSortList = false;
		sortType = CharacterSortType.LEVEL;
		Hide_SortList();
		Set_CharacterListData();
		Sort_CharacterList();
	}

	public void Clicked_Gacha()
	{
		Singleton<UIManager>.instance.ignorePushBoard = true;
		StartCoroutine(Cor_ClickedGacha());
	}

	IEnumerator Cor_ClickedGacha()
	{
		Singleton<PopupManager>.instance.enableFrontGuard();
		yield return new WaitForSeconds(0.3f);
		Singleton<PopupManager>.instance.enableFrontGuard(false);

		PopupGacha popupGacha = Singleton<PopupManager>.instance.Open<PopupGacha>();

		// When the gacha flow finishes, the callback reloads the panel with Init(false) so new
		// buddies appear.
		popupGacha.SetGachaInfo(delegate()
		{
			// 캐릭터 리스트 갱신
			CharacterSceneManager.characterList.Init(false);
		});
		popupGacha.SetAnimationType(GachaAnimationType.IDLE);
	}

	public void Clicked_AllCollection()
	{
		StartCoroutine(Cor_ClickedAllCollection());
	}

	IEnumerator Cor_ClickedAllCollection()
	{
		Singleton<PopupManager>.instance.enableFrontGuard();
		yield return new WaitForSeconds(0.3f);
		Singleton<PopupManager>.instance.enableFrontGuard(false);

		PopupAllCollection allCollection = Singleton<PopupManager>.instance.Open<PopupAllCollection>();
		// When the popup calls back, only the collection list is rebuilt, not the buddy data.
		allCollection.Init(delegate()
		{
			Set_CollectionListData();
		});
	}

	public void Callback_UseCharacter()
	{
		// Redraws the loaded cells from 0 to loadCount so changed buddy state shows, then closes
		// the selection.
		tb_Buddy.UpdateCellItemAtRange (0, tb_Buddy.loadCount);
		Clicked_UnselectedCharacter();
	}

	public void Clicked_Cha()
	{
		// 리소스가 없을 경우
		if(spine_MyCha == null)															
			return;

		// Plays "TODAY" once and queues a looping "IDLE" on track 0 to follow it.
		GOHelper.setCharacterAnimation(spine_MyCha, "TODAY", false, true);
		spine_MyCha.state.AddAnimation(0, "IDLE", true, 0f);
	}

	public void Clicked_UnselectedCharacter()
	{
		// Does nothing unless the overlay is visible. It re-focuses the table on the selected
		// index and returns the item's badge depth from 200 (set in CallBackSelectedCharacter) to
		// 10.
		if (obj_BuddySelectItem.gameObject.activeSelf == true) 		// 빈공간을 터치 시 버디 세팅 오브젝트가 펼쳐져 있는 다면 "선택 해제"
		{
			// 버디 선택 메뉴 비활성
			obj_BuddySelectItem.gameObject.SetActive(false);

			// 선택된 버디 아이템의 Depth를 기본 값(10)으로 변경
			// obj_BuddySelectedItem은 반드시 tb_Buddy에서 할당된 인스턴스 이므로, 사용하는 중에 Clear를 했다면 참조하고 있으므로 null이 될 수 없음.
			if(obj_BuddySelectedItem != null)
			{
				tb_Buddy.SetFocusCellItemIndex(obj_BuddySelectedItem.index);
				obj_BuddySelectedItem.obj_BadgeEvent.Set_Depth(10);	
				obj_BuddySelectedItem = null;
			}
		}
	}

	/// <summary>
	/// Request Guest login.
	/// </summary>
	/// <param name="callback">Callback.</param>
	public void RequestGuestLogin(System.Action callback = null)
	{
		// A stored UserKey is decrypted with AES.AESDecrypt256 and Const.pk. With no stored key an
		// empty mid is sent.
		string key = PlayerPrefs.GetString("UserKey", string.Empty);
		key = string.IsNullOrEmpty(key) == true ? string.Empty : AES.AESDecrypt256(key, Const.pk);

		ToS_guestlogin tos = new ToS_guestlogin();
		tos.mid = key;
		tos.osType = PopupTitle.getOsCode();
        tos.region = Singleton<GrowthyWrapper>.instance.getContryCode();
		tos.language = Singleton<Localizer>.instance.getCurrentLocale().ToString();

		Singleton<NetworkManager>.instance.sendPacket(tos, (res) =>
		{
			ToC_guestlogin toc = res as ToC_guestlogin;

			// A prologFlag of 0 sets the PROLOGUE step, and any other value sets COMPLETE.
			TutorialManager.type1Step = toc.prologFlag == 0 ? TutorialManager.Type1Step.PROLOGUE : TutorialManager.Type1Step.COMPLETE;

			GlobalDataManager.UserData.userID = toc.userId;
			GlobalDataManager.UserData.accessToken = toc.accessToken;
			GlobalDataManager.UserData.mid = toc.mid;
			GlobalDataManager.UserData.gameId = toc.gameId;

			// Only the guest key is kept: the returned mid is re-encrypted into UserKey and
			// UserSnsID is deleted. RequestSNSLogin does the reverse.
			PlayerPrefs.SetString("UserKey", AES.AESEncrypt256(toc.mid, Const.pk));
			PlayerPrefs.DeleteKey("UserSnsID");

			if(callback != null)
				callback();
		});
	}

	/// <summary>
	/// Request SNS login.
	/// </summary>
	/// <param name="type">Type.</param>
	public void RequestSNSLogin(int type, System.Action callback = null)
	{
		// Sends the Facebook id, token and given userType. The response fills the user data, and
		// the callback runs only after a second request sends list_SNSFriendInfo.
		ToS_login tos = new ToS_login();
		tos.snsId = SocialFacebook.UserFB_Id;
		tos.snsAccessToken = SocialFacebook.UserFB_AccessToken;
		tos.userType = type;
		tos.guestInfo = null;
		tos.osType = PopupTitle.getOsCode();
        tos.region = Singleton<GrowthyWrapper>.instance.getContryCode();
		tos.language = Singleton<Localizer>.instance.getCurrentLocale().ToString();

		Singleton<NetworkManager>.instance.sendPacket(tos, (res) =>
		{
			ToC_login toc = res as ToC_login;

			TutorialManager.type1Step = toc.prologFlag == 0 ? TutorialManager.Type1Step.PROLOGUE : TutorialManager.Type1Step.COMPLETE;

			GlobalDataManager.UserData.userID = toc.userId;
			GlobalDataManager.UserData.accessToken = toc.accessToken;
			GlobalDataManager.UserData.gameId = toc.gameId;
			GlobalDataManager.UserData.mid = toc.mid;

			Singleton<UIManager>.instance.isFlistExpired = toc.isFlistExpired;

			PlayerPrefs.SetString("UserSnsID", AES.AESEncrypt256(SocialFacebook.UserFB_Id, Const.pk));
			PlayerPrefs.DeleteKey("UserKey");

			ToS_friendlist tos2 = new ToS_friendlist();
			tos2.friends = Singleton<UIManager>.instance.list_SNSFriendInfo;
			Singleton<NetworkManager>.instance.sendPacket(tos2, (response) =>
			{
				// The friend list is emptied only after the server answers the friend list
				// request.
				Singleton<UIManager>.instance.list_SNSFriendInfo.Clear();

				if(callback != null)
					callback();
			});
		});
	}
	#endregion

	#region Event
	//버디 선택 이벤트 
	public void CallBackSelectedCharacter( GameObject obj )
	{
		// 중복된 버디 선택 시
		if(obj_BuddySelectedItem != null
		   && obj.Equals(obj_BuddySelectedItem.gameObject))
		{
			// Tapping the already selected buddy acts as a deselect.
			Clicked_UnselectedCharacter();
			return;
		}

		CharacterItem script = obj.GetComponent<CharacterItem>();

		// 버디 설정 화면 세팅
		obj_BuddySelectItem.transform.localPosition = obj.transform.localPosition;
		// The overlay moves to the tapped cell's position. The item's badge depth rises to 200 so
		// it draws above the others, and the table focuses its index.
		obj_BuddySelectItem.Set_Info(script.index);

		// 선택된 버디 아이템 세팅
		obj_BuddySelectedItem = script;
		obj_BuddySelectedItem.obj_BadgeEvent.Set_Depth(200);
		tb_Buddy.SetFocusCellItemIndex(script.index, true);
	}

	#endregion
}
