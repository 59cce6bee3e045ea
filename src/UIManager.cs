/*
 * Holds the game's session state as a persistent singleton: login type, heart settings, episode
 * and stage progress, shop items, gifts, rankings, badges, events and banners. ClearList empties
 * most of these collections. list_StageData, list_Profile, list_SellCoolTime and list_Item are not
 * cleared there. The stage helpers index list_StageData by stage number modulo maxStageInEpisode.
 * A set of string helpers shares one StringBuilder for concatenation and NGUI-style bold or italic
 * tags, and DelayOperation runs a callback after a delay using this object's coroutines.
 */
using UnityEngine;
using System.Text;
using System.Collections.Generic;
using Facebook.Unity;
using System;
using System.Collections;

public class UIManager : Singleton<UIManager>
{
	#region Constant
	public const string cryptoKey = "REPLACE_WITH_32_CHAR_CRYPTO_KEY!";
	public const string snsPrefsKey = "UserSnsID";
	public const string snsTokenKey = "UserSnsToken";
	public const string guestPrefsKey = "UserKey";
	#endregion

	#region Login Variables
	public LOGINTYPE loginType;
	public bool b_TitleLogin;
	#endregion

	#region Heart Variables
	public bool b_EnterEpisodeFromInGame;
	public int heartMaxCount;
	public int heartCoolTime;
	#endregion

	#region Episode Variables
	public int nextStageOpenFlag;
	public int firstEpisodeOpenFlag;
	public int isFlistExpired = -1;
	public int lastOpenStageIndex;

	public bool b_FirstEnterEpisodeScene = true;
	public bool b_FirstNoticePopup = true;
	public bool b_UnlockFlag;

	//2016-06-01 배달우편 뱃지삭제
	public bool clickPushBoard;
	public bool ignorePushBoard;
	#endregion

	#region Stage Variables
	public string stageType = "normal";
	public int topEnd = -1;
	public int bottomEnd = -1;
	public int lastClearStageIndex = -1;
	public int maxStageInEpisode;
	public ThemeFile mapData;
	#endregion

	#region System Variables
	// Int Variables
	public int newGiftCount;
	public bool showFriendPopup;
	#endregion
	#region All Atlas Load
	/// <summary>
	/// Emptied by ClearList along with the other per-session collections.
	/// </summary>
	public Dictionary<string, bool> dic_AllAtlasName = new Dictionary<string, bool>();
	#endregion

	#region Episode Variables
	// List Variables
	public List<EpisodeData> list_EpisodeData = new List<EpisodeData>();
	#endregion

	#region Stage Variables
	// List Variables
	public List<StageData> list_StageData = new List<StageData>();
	/// <summary>
	/// Not touched by ClearList, so it keeps its last value across a reset.
	/// </summary>
	public StageData lastStageData = new StageData();
	#endregion

	#region Event Variables
	// List Variables
	public int stageMyRank = -1;
	public List<StageRankData> list_StageRankData = new List<StageRankData>();
	public List<EventStageClearData> list_EventStageClearData = new List<EventStageClearData>();
	#endregion

	#region Item Variables
	// List Variables 
	public List<SellData> list_GoodsData = new List<SellData>();
	public List<SellData> list_GoodsSpecialData = new List<SellData>();
	public EventSpecialGacha specialGachaData;

	//2016-08-05 아이템 쿨타임 표시(하트, 기본 뽑기, 스페셜 뽑기)
	public Dictionary<string, SellInfoCoolTime> list_SellCoolTime = new Dictionary<string, SellInfoCoolTime> ();
	#endregion

	#region Gift Variables
	// List Variables
	public List<MailBoxData> list_GiftData = new List<MailBoxData>();
	#endregion

	#region Profile Variables
	// Dictionary Variables
	public Dictionary<string, Sprite> list_Profile = new Dictionary<string, Sprite>();
	#endregion

	#region SNS
	//2016-11-29 마스터 리자드 SNS 팝업
	public List<MassMessage> list_MassMessage = new List<MassMessage>();
	#endregion

	#region Store Variables
	// List Variables
	public List<ItemStateData> list_ItemStateData = new List<ItemStateData>();
	public List<ItemInfoPopup> list_Item = new List<ItemInfoPopup>();
	#endregion

	#region Ranking Variables
	// List Variables
	public List<RankFriendData> list_FriendRanking = new List<RankFriendData>();
	public List<SNSFriendInfo> list_SNSFriendInfo = new List<SNSFriendInfo>();
	#endregion

	#region Badge Variables
	// List Variables
	//2016-01-20 Dictionary로 리스트 변환(키 값 : 우편함 - "Gift", 타이틀 페이스북 버튼 위- "Gift_Title", 배달 우편함 - "PushBoard")
	public Dictionary<string, bool> list_Badge = new Dictionary<string, bool>();
	#endregion

	#region Alarm Variables
	// List Variables
	public List<object> list_Alarm = new List<object>();
	#endregion

	#region Event Variables
	public Dictionary<int, EventInfoData> list_Event = new Dictionary<int, EventInfoData>();
	#endregion

	#region Banner Variables
	//2016-06-19 이벤트 우측 끝에 배너 처리
	public List<int> list_Banner = new List<int>();
	public List<int> list_BannerDetail = new List<int>();

	#endregion

	public BuyItemCallBack onFinishedBuyItemAfterUse;
	public delegate void BuyItemCallBack();

	public Localizer.Locale tempLocale;

	/// <summary>
	/// Shared by every string helper. Each call clears it first, so the strings returned by earlier
	/// calls are unaffected by later ones.
	/// </summary>
	StringBuilder sb = new StringBuilder();

	#region List Methods
	public void ClearList()
	{
		dic_AllAtlasName.Clear();

		list_EpisodeData.Clear();
		list_StageRankData.Clear();
		list_EventStageClearData.Clear();
		list_GoodsData.Clear();
		list_GoodsSpecialData.Clear();
		list_GiftData.Clear();
		list_ItemStateData.Clear();
		list_FriendRanking.Clear();
		list_SNSFriendInfo.Clear();
		list_Alarm.Clear();
		list_MassMessage.Clear ();
		list_Badge.Clear();
		list_Event.Clear();
		list_Banner.Clear();
		list_BannerDetail.Clear();
	}

	public StageData GetStageData(int stage)
	{
		// Only the remainder is used to index the list. For example, with 20 stages per episode,
		// stage 45 maps to element 5. A maxStageInEpisode of zero makes the division throw.
		int epiNum = stage / Singleton<UIManager>.instance.maxStageInEpisode;
		int stgNum = stage % Singleton<UIManager>.instance.maxStageInEpisode;

		return list_StageData[stgNum];
	}

	public bool Check_StageClear(int index)
	{
		// An empty list means no stage data has arrived yet, which is reported as not cleared.
		if (list_StageData.Count > 0)
		{
			// A stage counts as cleared when it has at least one star, using the same modulo index
			// as GetStageData.
			if (list_StageData[index % Singleton<UIManager>.instance.maxStageInEpisode].star > 0)
				return true;
			else
				return false;
		}
		else
		{
			return false;
		}
	}

	public void UpdateStageStar(int index, int count)
	{
		// This writes through the object returned by GetStageData, so the entry in list_StageData
		// changes.
		GetStageData(index).star = count;
		return;
	}

	public Sprite GetProfile(string snsId, Action<Sprite> callback = null)
	{
		// A cached sprite is returned at once. Otherwise a fetch starts, null is returned, and the
		// callback later receives the sprite.
		if (list_Profile.ContainsKey(snsId))
		{
			return list_Profile[snsId];
		}
		else
		{
			// Each call made before the first fetch completes starts another fetch. The callback
			// tolerates this by overwriting an existing entry rather than adding a duplicate.
			Singleton<SocialFacebook>.instance.GetThumbnailImage(snsId, (Texture2D texture2D) =>
			{
				// If the texture is null, nothing is cached and the callback is never invoked.
				if (texture2D != null)
				{
					// The sprite covers the whole texture and has its pivot at the bottom-left
					// corner.
					Sprite sprite = Sprite.Create(texture2D, new Rect(Vector2.zero, new Vector2(texture2D.width, texture2D.height)), Vector2.zero);
					sprite.name = snsId;

					if (list_Profile.ContainsKey(snsId))
					{
						list_Profile[snsId] = sprite;
					}
					else
					{
						list_Profile.Add(snsId, sprite);
					}

					if (callback != null)
					{
						callback(list_Profile[snsId]);
					}
				}
			});
		}

		return null;
	}

	public void ReplaceBadgeFlag(string key, bool value)
	{
		// Sets the flag, adding the key if it is missing.
		if (list_Badge.ContainsKey(key))
		{
			list_Badge[key] = value;
		}
		else
		{
			list_Badge.Add(key, value);
		}
	}

	public bool GetBadgeFlag(string key)
	{
		// An unknown key reads as false.
		if (list_Badge.ContainsKey(key))
		{
			return list_Badge[key];
		}
		return false;
	}
	#endregion

	#region String Adder
	public string StringAdder(string str1, string str2)
	{
		sb.Length = 0;
		sb.AppendFormat("{0}{1}", str1, str2);
		return sb.ToString();
	}

	public string StringArrayAdder(params string[] strArray)
	{
		sb.Length = 0;
		for (int i = 0; i < strArray.Length; i++)
		{
			sb.Append(strArray[i]);
		}
		return sb.ToString();
	}

	//2016-09-12 문자열에 볼드체 적용, 이탤릭 혼합 메소드 추가
	public string StringStyleBold(string _str)
	{
		sb.Length = 0;
		sb.AppendFormat("[b]{0}[/b]", _str);
		return sb.ToString();
	}

	public string StringStyleBoldItalic(string _str)
	{
		sb.Length = 0;
		sb.AppendFormat("[b][i]{0}[/b][/i]", _str);
		return sb.ToString();
	}

	public string StringAdderBold(string str1, string str2)
	{
		sb.Length = 0;
		sb.AppendFormat("[b]{0}{1}[/b]", str1, str2);
		return sb.ToString();
	}

	public string StringAdderBoldItalic(string str1, string str2)
	{
		sb.Length = 0;
		sb.AppendFormat("[b][i]{0}{1}[/b][/i]", str1, str2);
		return sb.ToString();
	}
	#endregion

	//2016 08 06 딜레이 함수
	public void DelayOperation (float _delay = 0f, Action _callback = null)
	{
		// Runs on this singleton, which persists across scene loads. WaitForSeconds uses scaled
		// time, so a zero time scale holds the callback back.
		StartCoroutine (Cor_DelayOperation ( _delay, _callback));
	}

	private IEnumerator Cor_DelayOperation(float _delay = 0f, Action _callback = null)
	{
		yield return new WaitForSeconds (_delay);
		if (_callback != null) _callback ();

	}

}
