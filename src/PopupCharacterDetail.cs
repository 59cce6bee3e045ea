/*
 * Popup showing one character's details. Init fills the name, tier, level, exp, score bonus, skill
 * and use-button state from CharInfoData and the optional owned CharacterData, where null means
 * the character is not owned. The prev and next buttons walk list_TargetBuddy and call Init again
 * with a direction, which slides and cross-fades a new Spine character in through coroutines.
 * During that transition, b_MoveChar blocks further navigation. Server requests go through
 * NetworkManager callbacks, which update CharacterSceneManager's lists and refresh this popup or
 * the list.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using Spine.Unity;

public class PopupCharacterDetail : MonoBehaviour
{
    public GameObject screen;
	public Transform obj_charPos;
    public SkeletonAnimation spine_Cha;
    /// <summary>
    /// Holds the incoming character during a slide transition. Each close path destroys it if the
    /// popup closes mid-transition and clears b_MoveChar.
    /// </summary>
    SkeletonAnimation spine_NewCha;

	public BTLabel txt_Star;
	public BTLabel txt_Name;
    public BTLabel txt_Level;
    public BTLabel txt_Exp;
    public UIProgressBar pb_Exp;
    public BTLabel txt_Score;
	public BTLabel txt_Skill;
    public GameObject obj_LevelLock;
    public GameObject obj_Tip;

    public BTButton btn_Use;
    public UISprite img_Use;
	public BTLabel txt_Use;

	public GameObject obj_Enable;
	public GameObject obj_Disable;
	public BTButton btn_PrevEnable;
	public BTButton btn_PrevDisable;
	public BTButton btn_NextEnable;
	public BTButton btn_NextDisable;

	/// <summary>
	/// The sound id returned when the character's voice animation is played. It is stopped when the
	/// popup closes or switches to gacha.
	/// </summary>
	string currentVoice;

    /// <summary>
    /// Position of the shown character in list_TargetBuddy. It is -1 if the character is not in the
    /// list, and it drives the prev/next buttons.
    /// </summary>
    int index;
    string charCode;
    bool b_Own;
    bool b_Gacha;
    /// <summary>
    /// Set while a use request is pending, so repeated taps send only one request.
    /// </summary>
    bool b_Sending;
	bool b_MoveChar;

    /// <summary>
    /// _changeAnimate is 0 to replace the character at once. A value of 1 or -1 slides the new
    /// character in from the right or from the left.
    /// </summary>
    public void Init(CharInfoData _charInfoData, CharacterData _charData, int _changeAnimate = 0)
    {
        charCode = _charInfoData.charcode;
        b_Gacha = false;

        // These go through BTLabel.text, so the charcode and tier become label keys. They resolve
        // through the string table only if those labels use it.
        txt_Name.text = _charInfoData.charcode;
        txt_Star.text = _charInfoData.tier.ToString();
        
        if (_changeAnimate != 0)
        {
            StartCoroutine(Cor_ChangeChar(_changeAnimate));
        }
        else
        {
            Set_Character(_charInfoData.charcode);
        }
        obj_LevelLock.SetActive(false);
        // The exp colours are reset here because the level-cap branch recolours them, and Init is
        // reused when moving between characters.
        txt_Exp.color = new Color(255f / 255f, 255f / 255f, 255f / 255f, 255f / 255f);
        txt_Exp.effectColor = new Color(120f / 255f, 5f / 255f, 5f / 255f, 255f / 255f);
        
        // IndexOf returns -1 for a character not in the list. Set_Btn then shows prev as disabled.
        index = CharacterSceneManager.characterList.list_TargetBuddy.IndexOf(_charInfoData);
        Set_Btn(index);

        // For a character the player does not own: placeholder level, 0% exp, the skill at break
        // count 0, and the score bonus computed for level 1.
        if (_charData == null)
        {
            b_Own = false;

            obj_Tip.SetActive (false);
            txt_Level.Format ("COM_LV", "--/--");
            txt_Exp.text = string.Format ("{0:P0}", 0f);
            pb_Exp.value = 0f;
            MasterData.instance.setSkillData(txt_Skill, _charInfoData.charcode, 0);
            txt_Score.text = string.Format("{0:F1}%", PopupGameStart.computeSkillScoreBonus(_charInfoData.tier, 1));

            // The button stays active even when the character is not owned, so Clicked_Use can
            // open the gacha or show the notice.
            btn_Use.enabled = true;
            btn_Use.GetComponent<Animator>().enabled = true;
            img_Use.spriteName = "btn_global_01";

            if (_charInfoData.gacha == 1)
            {
                b_Gacha = true;
                obj_Enable.SetActive (true);
                obj_Disable.SetActive (false);

                txt_Use.text = "CHAR_BTN_GACHA";
                txt_Use.color = new Color( 201f/255f, 57f/255f, 19f/255f, 255f/255f );
                txt_Use.effectColor = new Color( 255f/255f, 248f/255f, 109f/255f, 255f/255f );
            }
            else
            {
                obj_Enable.SetActive (false);
                obj_Disable.SetActive (true);
            }
        }
        else
        {
            b_Own = true;

            obj_Tip.SetActive (true);
            // The level is derived from exp and tier. The cap also depends on the break count.
            int level = MasterData.instance.getLevel (_charData.exp, _charData.tierNo);
            int maxLv = MasterData.instance.getMaxLv (_charData.tierNo, _charData.breakCount);
            int totalBreakCount = MasterData.instance.GetCharGradeData(_charData.tierNo).limitcount;

            // The computed level is above the current cap. The stored level and the cap are shown,
            // with a full bar. If every break is already used, the max text is shown; otherwise
            // the lock indicator is shown, recoloured.
            if (level > maxLv)
            {
                txt_Level.Format ("COM_LV", _charData.level + " / " + MasterData.instance.getMaxLv (_charData.tierNo, _charData.breakCount));
                txt_Score.text = string.Format("{0:F1}%", PopupGameStart.computeSkillScoreBonus(_charInfoData.tier, _charData.level));
                if(_charData.breakCount == totalBreakCount)
                {
                    txt_Exp.text = MasterData.instance.getString("BUDDY_LEVEL_MAX2");
                    pb_Exp.value = 1f;
                }
                else
                {
                    obj_LevelLock.SetActive(true);
                    txt_Exp.text = string.Format ("<<  {0:P0}", 1.0f);

                    txt_Exp.color = new Color( 200f/255f, 60f/255f, 25f/255f, 255f/255f );
                    txt_Exp.effectColor = new Color( 252f/255f, 248f/255f, 112f/255f, 255f/255f );
                    pb_Exp.value = 1f;
                }
            }
            else
            {
                txt_Level.Format ("COM_LV", level + " / " + MasterData.instance.getMaxLv (_charData.tierNo, _charData.breakCount));
                txt_Score.text = string.Format("{0:F1}%", PopupGameStart.computeSkillScoreBonus(_charInfoData.tier, level));
                float ratio = MasterData.instance.getCurrentExpRatio (_charData.exp, _charData.tierNo);
                txt_Exp.text = string.Format ("{0:P0}", ratio);
                pb_Exp.value = ratio;
            }

            obj_Enable.SetActive (true);
            obj_Disable.SetActive (false);

            // The character already in use gets a greyed, non-interactive use button with its
            // animator disabled.
            if(charCode == GlobalDataManager.UserData.userCharCode)
            {
                btn_Use.enabled = false;
                btn_Use.GetComponent<Animator>().enabled = false;
                img_Use.spriteName = "btn_global_06";
                txt_Use.text = "BUDDY_USE";
                txt_Use.color = new Color( 82f/255f, 82f/255f, 82f/255f, 255f/255f );
                txt_Use.effectColor = new Color( 191f/255f, 191f/255f, 191f/255f, 255f/255f );
            }
            else
            {
                btn_Use.enabled = true;
                btn_Use.GetComponent<Animator>().enabled = true;
                img_Use.spriteName = "btn_global_01";

                txt_Use.text = "BUDDY_USE";
                txt_Use.color = new Color( 201f/255f, 57f/255f, 19f/255f, 255f/255f );
                txt_Use.effectColor = new Color( 255f/255f, 248f/255f, 109f/255f, 255f/255f );
            }
			MasterData.instance.setSkillData(txt_Skill, _charInfoData.charcode, _charData.breakCount);
        }
    }

	/// <summary>
	/// The old character is destroyed before the new one is created, so only one stays under
	/// obj_charPos's parent.
	/// </summary>
	public void Set_Character(string charCode)
	{
		if(spine_Cha != null)
		{
			Destroy (spine_Cha.gameObject);
			spine_Cha = null;
		}

		spine_Cha = GOHelper.InstantiateCharacter (charCode, obj_charPos.parent, obj_charPos.localPosition, new Vector3(0.5f, 0.5f, 0f), 1001);
	}

	/// <summary>
	/// Example with 5 characters: index 0 shows prev disabled and next enabled; index 4 shows prev
	/// enabled and next disabled.
	/// </summary>
	public void Set_Btn(int index)
	{
		btn_PrevDisable.gameObject.SetActive (false);
		btn_PrevEnable.gameObject.SetActive (false);
		btn_NextDisable.gameObject.SetActive (false);
		btn_NextEnable.gameObject.SetActive (false);

		if (index <= 0)
		{
			btn_PrevDisable.gameObject.SetActive (true);
		}
		else
		{
			btn_PrevEnable.gameObject.SetActive (true);
		}

		if (index >= CharacterSceneManager.characterList.list_TargetBuddy.Count - 1)
		{
			btn_NextDisable.gameObject.SetActive (true);
		}
		else
		{
			btn_NextEnable.gameObject.SetActive (true);
		}
	}

	/// <summary>
	/// Trace for direction 1: targetPosX is 150. The old character moves to -150 over 0.5s while
	/// fading out over 0.3s. After 0.15s the new one, for the charCode Init already set, spawns at
	/// +150, moves to the centre over 0.5s and fades in over 0.15s. After 0.5s more the old one is
	/// destroyed and the new one takes its place, so the transition lasts 0.65s in all.
	/// </summary>
	IEnumerator Cor_ChangeChar(int _changeIndex)
	{
		b_MoveChar = true;

		float targetPosX = 150f * _changeIndex;

		if(spine_Cha != null)
		{
			spine_Cha.transform.DOLocalMove (obj_charPos.localPosition + new Vector3 (targetPosX * -1f, 0f, 0f), 0.5f).SetEase (Ease.InSine);

			StartCoroutine (Cor_FadeOutChar (spine_Cha, 0.3f));
		}

		yield return new WaitForSeconds (0.15f);

		spine_NewCha = GOHelper.InstantiateCharacter (charCode, obj_charPos.parent, obj_charPos.localPosition + new Vector3 (targetPosX, 0f, 0f), new Vector3 (0.5f, 0.5f, 0f), 1001);
		spine_NewCha.transform.DOLocalMove (obj_charPos.localPosition, 0.5f).SetEase (Ease.OutCubic);
		StartCoroutine (Cor_FadeInChar (spine_NewCha, 0.15f));

		yield return new WaitForSeconds (0.5f);

		Destroy (spine_Cha.gameObject);
		spine_Cha = spine_NewCha;
		spine_NewCha = null;

		b_MoveChar = false;
	}

	/// <summary>
	/// Raises alpha in steps of 0.01s. WaitForSeconds resumes on frame boundaries, so real time can
	/// run longer. Alpha is forced to exactly 1 after the loop.
	/// </summary>
	IEnumerator Cor_FadeInChar(SkeletonAnimation _char, float _duration)
	{
		_char.skeleton.SetColor (new Color(1f, 1f, 1f, 0f));

		float interval = 0f;
		do
		{
			yield return new WaitForSeconds (0.01f);
			interval += 0.01f;
			_char.skeleton.SetColor (new Color(1f, 1f, 1f, (1f * interval) / _duration));

		} while (interval <= _duration);

		_char.skeleton.SetColor (new Color(1f, 1f, 1f, 1f));
	}

	/// <summary>
	/// Mirror of the fade-in, finishing at alpha 0 so the character is invisible before it is
	/// destroyed.
	/// </summary>
	IEnumerator Cor_FadeOutChar(SkeletonAnimation _char, float _duration)
	{
		_char.skeleton.SetColor (new Color(1f, 1f, 1f, 1f));

		float interval = 0f;
		do
		{
			yield return new WaitForSeconds (0.01f);
			interval += 0.01f;
			_char.skeleton.SetColor (new Color(1f, 1f, 1f,1f - ((1f * interval) / _duration)));

		} while (interval <= _duration);

		_char.skeleton.SetColor (new Color(1f, 1f, 1f, 0f));
	}

    /// <summary>
    /// Three cases: an owned character asks for confirmation before requesting use; an unowned
    /// gacha character closes this popup and opens the gacha; anything else shows a notice.
    /// </summary>
    public void Clicked_Use()
    {
        if (b_Own)
        {
            if (b_Sending)
                return;

            PopupSystem _popSystem = Singleton<PopupManager>.instance.Open<PopupSystem>();
            _popSystem.Init( SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0f, null, (obj) =>
            {
                RequestBuddyUse();
            });
            _popSystem.SetSystemText("BUDDY_INUSE_ING");
        }
        else if(b_Gacha)
        {
            // The voice is stopped before closing. The close callback cleans up a half-finished
            // transition and then opens the gacha, whose completion reinitialises the character
            // list.
            Singleton<SoundManager>.instance.StopSound(currentVoice);

            Singleton<PopupManager>.instance.Close (this.transform.gameObject, 0f, () => {
                if(spine_NewCha != null)
                {
                    Destroy (spine_NewCha.gameObject);
                    spine_NewCha = null;
                    b_MoveChar = false;
                }

                PopupGacha popup = Singleton<PopupManager>.instance.Open<PopupGacha>();
                popup.SetGachaInfo(() => {
                    CharacterSceneManager.characterList.Init(false);
                });
                popup.SetAnimationType(GachaAnimationType.IDLE);
            });
        }
        else
        {
            PopupSystem _popSystem = Singleton<PopupManager>.instance.Open<PopupSystem>();
			_popSystem.Init( SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 3f);
            _popSystem.SetSystemText("CHAR_BTN_NOGACHA_TAP");
        }
    }

    public void Clicked_Close()
    {
        Singleton<SoundManager>.instance.StopSound(currentVoice);
        Singleton<PopupManager>.instance.Close (this.transform.gameObject, 0f, () => {
            if(spine_NewCha != null)
            {
                Destroy (spine_NewCha.gameObject);
                spine_NewCha = null;
                b_MoveChar = false;
            }
        });
    }

    /// <summary>
    /// Plays the TODAY animation, keeping its sound id for later stopping, and queues IDLE looping
    /// on track 0 after it.
    /// </summary>
    public void Clicked_Cha()
    {
        if (spine_Cha == null)
        {
            return;
        }

        currentVoice = GOHelper.setCharacterAnimation(spine_Cha, "TODAY", false, true);
        spine_Cha.state.AddAnimation(0, "IDLE", true, 0);
    }

    /// <summary>
    /// Works only for owned characters. After confirmation, the cost of the next break (breakCount
    /// + 1) is checked against userCoin. With too few coins a purchase prompt opens, leading to the
    /// coin shop. Otherwise a coin limit break is requested.
    /// </summary>
    public void Clicked_LockLv()
    {
        if (CharacterSceneManager.characterList.list_Buddy.ContainsKey(charCode))
        {
            CharacterData myData = CharacterSceneManager.characterList.list_Buddy[charCode];

            PopupSystem _popSystem = Singleton<PopupManager>.instance.Open<PopupSystem>();
            _popSystem.Init(SYSTEMPOPUP_TYPE.CHARACTERBREAK, false, 0f, null, (obj) =>
            {
                int nBreakCost = MasterData.instance.GetCharGradeData(myData.tierNo).GetBreakCost(myData.breakCount + 1);
                if ( GlobalDataManager.UserData.userCoin < nBreakCost)
                {
                    PopupSystem _popSystem2 = Singleton<PopupManager>.instance.Open<PopupSystem>();
                    _popSystem2.Init(SYSTEMPOPUP_TYPE.INGAME_BUY_CASH, false, 0f, null, (shopObj) =>
                    {
                        MasterData.instance.GetListSellData("COIN");
                        PopupGoods popup = Singleton<PopupManager>.instance.Open<PopupGoods>();
                        popup.Init(GoodsTableType.COIN);
                    });
                    _popSystem2.SetBuyCash("COIN", null);
                }
                else
                {
                    ToS_limitbreakwithcoin req = new ToS_limitbreakwithcoin();
                    req.charCode = myData.charCode;
                    Singleton<NetworkManager>.instance.sendPacket(req, (ToC_Base res) =>
                    {
                        ToC_limitbreakwithcoin toc = (ToC_limitbreakwithcoin)res;
                        // The server's buddy replaces the local entry before the popup and list
                        // are rebuilt, so both read the new break count.
                        CharacterSceneManager.characterList.list_Buddy[toc.myBuddy.charCode] = toc.myBuddy;
                        CharacterSceneManager.characterList.Set_MyCha();
                        // Init is called without animation, so the character is rebuilt in place.
                        Init(MasterData.instance.GetCharInfoData(toc.myBuddy.charCode), toc.myBuddy);

                        CharacterSceneManager.characterList.Init(false);
                        PopupGacha popup = Singleton<PopupManager>.instance.Open<PopupGacha>();
                        popup.SetGachaInfo(GachaAnimationType.BREAKCOIN, toc.myBuddy);
                        popup.b_GiftBoxReward = true;
                        popup.fromCoinBreak = true;
                    });
                }
            });
            _popSystem.SetCharacterBreak(myData);
        }
    }

	/// <summary>
	/// Skipped during a transition or at the first character. Owned data is looked up so Init picks
	/// the correct branch, and -1 makes the new character enter from the left.
	/// </summary>
	public void Clicked_PrevChar()
	{
		if (b_MoveChar)
			return;

		if (index <= 0)
			return;

		CharInfoData _newCharInfo = CharacterSceneManager.characterList.list_TargetBuddy [index - 1];
		CharacterData _myCharData = CharacterSceneManager.characterList.list_Buddy.ContainsKey (_newCharInfo.charcode) ? CharacterSceneManager.characterList.list_Buddy [_newCharInfo.charcode] : null;

		Init (_newCharInfo, _myCharData, -1);
	}

	public void Clicked_NextChar()
	{
		if (b_MoveChar)
			return;

		// Skipped at the last character. A direction of 1 makes the new character enter from the
		// right.
		if (index >= CharacterSceneManager.characterList.list_TargetBuddy.Count - 1)
			return;

		CharInfoData _newCharInfo = CharacterSceneManager.characterList.list_TargetBuddy [index + 1];
		CharacterData _myCharData = CharacterSceneManager.characterList.list_Buddy.ContainsKey (_newCharInfo.charcode) ? CharacterSceneManager.characterList.list_Buddy [_newCharInfo.charcode] : null;

		Init (_newCharInfo, _myCharData, 1);
	}

    /// <summary>
    /// b_Sending stays set until the response arrives. The response clears the character's new
    /// flag, stores the charcode in PlayerPrefs and in user data, and then shows the success popup.
    /// </summary>
    public void RequestBuddyUse()
    {
        b_Sending = true;

        ToS_buddyinuse req = new ToS_buddyinuse();
        req.charCode = this.charCode;
		Singleton<NetworkManager>.instance.sendPacket(req, (ToC_Base res) =>
        {
            b_Sending = false;

            ToC_buddyinuse toc = (ToC_buddyinuse)res;
            if(CharacterSceneManager.characterList.list_Buddy.ContainsKey(charCode))
            {
                CharacterSceneManager.characterList.list_Buddy[charCode].newFlag = 0;
            }
            PlayerPrefs.SetString("UserCharCode", toc.myBuddy.charCode);

            GlobalDataManager.UserData.userCharCode = toc.myBuddy.charCode;
            Click_SuccessUse();
        });
    }

    /// <summary>
    /// The list callbacks run as soon as the popup opens. Only closing this detail popup, after
    /// 0.3s, waits for the player's OK.
    /// </summary>
    void Click_SuccessUse()
    {
        PopupSystem _popSystem = Singleton<PopupManager>.instance.Open<PopupSystem>();
        _popSystem.Init( SYSTEMPOPUP_TYPE.EQUIP_CHARACTER, false, 0f, null, (obj) =>
        {
            Singleton<PopupManager>.instance.Close(this.transform.gameObject, 0.3f, () => {
                if(spine_NewCha != null)
                {
                    Destroy (spine_NewCha.gameObject);
                    spine_NewCha = null;
                    b_MoveChar = false;
                }
            });
        });
        _popSystem.SetSystemText("BUDDY_INUSE_DONE");
        CharacterSceneManager.characterList.Callback_UseCharacter();
        CharacterSceneManager.characterList.Set_MyCha();
    }
}
