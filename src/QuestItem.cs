/*
 * Renders one quest row. Set_Quest stores the QuestData, chooses visuals from completeFlag, then
 * fills the icon, description, progress gauge and reward in that order. completeFlag 3 means
 * finished, 0 means in progress with nothing to claim, and any other value means a reward can be
 * claimed. Master data looked up by questId supplies the icon name and, for CLEARSTAGE_NUM quests,
 * the stage number. setQuestIcon is static, so other views can draw the same icon into their own
 * widgets.
 */
using UnityEngine;

public class QuestItem : MonoBehaviour {

    public UISprite img_BG;
    public UISprite img_Icon;
    public BTLabel txt_Desc;
    public UISprite img_RewardIcon;

    public GameObject complete;
    public GameObject inComplete;
    public GameObject completeMark;
    public QuestData questData;


    #region GUI Fake data
    public GameObject receiveAvailable;
    public GameObject receiveDisable;
    public BTButton receiveBtn;
    public UISprite receiveBtnBg;

    public GameObject stageIcon;
    public BTLabel stageNum0;
    public BTLabel stageNum1;

    public GameObject completeProgressBar;
    public GameObject inCompleteProgressBar;

    #endregion

    public void Set_Quest(QuestData _data)
    {
        questData = _data;
        //진행상태에 따른 비주얼 처리 
        if (_data.completeFlag == 3)
        {
            // Finished quests show the complete panel and mark. setReceiveAvailable is not called
            // here, and SetReward returns early for this flag, so the claim widgets keep whatever
            // state they already had.
            complete.gameObject.SetActive(true);
            inComplete.SetActive(false);
            completeMark.SetActive(true);
        }
        else if (_data.completeFlag == 0)
        {
            complete.gameObject.SetActive(false);
            inComplete.SetActive(true);
            completeMark.SetActive(false);
            // Flag 0 shows progress, but the claim button is disabled and the greyed reward
            // container is used.
            setReceiveAvailable (false);
        }
        else
        {
            complete.gameObject.SetActive(false);
            inComplete.SetActive(true);
            completeMark.SetActive(false);
            // Any flag other than 0 or 3 counts as claimable.
            setReceiveAvailable(true);
        }

        // Master data is indexed by questId. Here it is used only for value2 of stage-count
        // quests.
        QuestMData questMData = MasterData.instance.questData[_data.questId];
        
        int questMaxValue = _data.maxValue;
        // For CLEARSTAGE_NUM the description shows the target stage from master data, while
        // SetGauge below still uses _data.maxValue as the denominator.
        if (_data.questType == "CLEARSTAGE_NUM")
        {
            questMaxValue = questMData.value2;
        }

        setQuestIcon(stageIcon, img_Icon, stageNum0, stageNum1, _data);
        SetDesc(_data.completeFlag, _data.questType, questMaxValue);
        SetGauge(_data.completeFlag, _data.curValue, _data.maxValue);
        SetReward(_data.completeFlag, _data.rewardType, _data.rewardCount, _data.rewardCode);
    }

    /// <summary>
    /// Stage-count quests hide the sprite, show the stage badge and write master value2 into both
    /// labels, so value2 40 gives "40" twice. Other quests show the sprite named by the master data
    /// icon.
    /// </summary>
    public static void setQuestIcon(GameObject _stageIcon, UISprite _imgIcon, BTLabel _stageNum0, BTLabel _stageNum1, QuestData questData)
    {
        QuestMData i_data = MasterData.instance.questData[questData.questId];
        string icon_Res = i_data.icon;
        if(questData.questType == "CLEARSTAGE_NUM")
        {
            _stageIcon.SetActive (true);
            _imgIcon.gameObject.SetActive(false);
            _stageNum0.text = i_data.value2.ToString();
            _stageNum1.text = i_data.value2.ToString();
            
        }
        else
        {
            _stageIcon.SetActive(false);
            _imgIcon.gameObject.SetActive(true);
			// Looks the sprite up in the widget's current atlas first. If it is missing, it calls
			// GOHelper.changeAtlas with uicommon and queries the widget's atlas again. If it is
			// still missing, it logs and returns, leaving spriteName at its previous value.
			UISpriteData spriteData = _imgIcon.atlas.GetSprite (icon_Res);
			if (spriteData == null)
				{
					GOHelper.changeAtlas (_imgIcon, "uicommon" );
					spriteData = _imgIcon.atlas.GetSprite(icon_Res);

					if (spriteData == null )
					{
						Debug.LogError ("sprite not exist.");

						return;
					}
				}
					   
			_imgIcon.spriteName = icon_Res;
        }
    }

    private void SetDesc(int _completeFlag, string _desc, int _maxVal)
    {
        txt_Desc.Format(_desc, _maxVal);
        string desc = MasterData.instance.getString(_desc);
        desc = string.Format(_desc, _maxVal);
    }
    private void SetGauge(int _completeFlag, int _curValue, int _maxValue)
    {
        // Only the bar that matches the flag is shown. Its children named IMG_bar and TXT_count
        // are found by name on each call, so renaming them in the prefab breaks this lookup.
        BTLabel txt_QuestRate = null;
        UIProgressBar gb_Sprite = null;
        if (_completeFlag == 3)
        {
            completeProgressBar.SetActive(true);
            inCompleteProgressBar.SetActive(false);
            gb_Sprite = completeProgressBar.transform.Find("IMG_bar").GetComponent<UIProgressBar>();
            txt_QuestRate = completeProgressBar.transform.Find("TXT_count").GetComponent<BTLabel>();
        }
        else
        {
            completeProgressBar.SetActive(false);
            inCompleteProgressBar.SetActive(true);
            gb_Sprite = inCompleteProgressBar.transform.Find("IMG_bar").GetComponent<UIProgressBar>();
            txt_QuestRate = inCompleteProgressBar.transform.Find("TXT_count").GetComponent<BTLabel>();
        }

        // Float division gives the fill ratio, e.g. curValue 3 with maxValue 5 gives 0.6 and the
        // label "3/5".
        gb_Sprite.value = (float)_curValue / (float)_maxValue;
        txt_QuestRate.text = string.Format("{0}/{1}", _curValue, _maxValue);
    }

    /// <summary>
    /// Children must be named "0", "1" and so on up to childCount-1. The first activeCount are
    /// shown and the rest hidden, e.g. activeCount 2 over four children shows 0 and 1. An
    /// activeCount at or above childCount shows all; zero or a negative value hides all.
    /// </summary>
    public void setChildActive(Transform parent, int activeCount)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform screen = parent.Find(i.ToString());
            if (i < activeCount)
            {
                screen.gameObject.SetActive(true);
            }
            else
            {
                screen.gameObject.SetActive(false);
            }
        }
    }

    private void SetReward(int _completeFlag, string _rewardType, int _rewardAmount, string rewardCode)
    {
        // Finished quests leave the reward widgets untouched.
        if (_completeFlag == 3)
        {
            return;
        }
        GameObject img_RewardCoin = null;
        GameObject img_RewardRuby = null;
        GameObject img_RewardHeartfree = null;
        GameObject img_RewardTicket = null;

        BTLabel txt_RewardAmount = null;

        // Every child of both containers is hidden first, including the amount label, so exactly
        // one reward icon ends up visible after the type check below.
        foreach (Transform child in receiveAvailable.transform)
        {
            child.gameObject.SetActive(false);
        }

        foreach (Transform child in receiveDisable.transform)
        {
            child.gameObject.SetActive(false);
        }

        // Flag 0 fills the greyed container and any other flag fills the claimable one. Each
        // container must have the five children named here.
        if (_completeFlag == 0)
        {
            img_RewardCoin = receiveDisable.transform.Find("IMG_RewardCoin").gameObject;
            img_RewardRuby = receiveDisable.transform.Find("IMG_RewardRuby").gameObject;
            txt_RewardAmount = receiveDisable.transform.Find("TXT_RewardAmount").GetComponent<BTLabel>();
            img_RewardHeartfree = receiveDisable.transform.Find("IMG_RewardHeartfree").gameObject;
            img_RewardTicket = receiveDisable.transform.Find("IMG_RewardTicket").gameObject;
        }
        else
        {
            img_RewardCoin = receiveAvailable.transform.Find("IMG_RewardCoin").gameObject;
            img_RewardRuby = receiveAvailable.transform.Find("IMG_RewardRuby").gameObject;
            txt_RewardAmount = receiveAvailable.transform.Find("TXT_RewardAmount").GetComponent<BTLabel>();
            img_RewardHeartfree = receiveAvailable.transform.Find("IMG_RewardHeartfree").gameObject;
            img_RewardTicket = receiveAvailable.transform.Find("IMG_RewardTicket").gameObject;

        }

        //보상 수량 셋팅
        txt_RewardAmount.gameObject.SetActive(true);
        // Heart rewards show a duration taken from rewardCode instead of a number. A code not
        // listed leaves the label's previous text in place.
        if (_rewardType == "HEART_FREE")
        {
            if (rewardCode == "HEART_30M")
                txt_RewardAmount.text = "30M";
            else if (rewardCode == "HEART_1H")
                txt_RewardAmount.text = "1H";
            else if (rewardCode == "HEART_2H")
                txt_RewardAmount.text = "2H";
            else if (rewardCode == "HEART_3H")
                txt_RewardAmount.text = "3H";
            else if (rewardCode == "HEART_6H")
                txt_RewardAmount.text = "6H";
        }
        else
        {
            // All other reward types show rewardCount through StringHelper.toMonetaryString.
            txt_RewardAmount.text = StringHelper.toMonetaryString(_rewardAmount);
        }
        //보상종류에 따라 아이콘 변경
        if (_rewardType.Equals("COIN"))
        {
            img_RewardCoin.SetActive(true);
        }
        else if (_rewardType == "HEART_FREE")
        {
            img_RewardHeartfree.SetActive(true);
        }
        else if (_rewardType == "TICKET_CG")
        {
            img_RewardTicket.SetActive(true);
        }
        else
        {
            // Any type not matched above falls back to the ruby icon.
            img_RewardRuby.SetActive(true);
        }
    }

    /// <summary>
    /// Switches between the claimable and greyed reward containers and turns the button component
    /// and its Animator on or off together. It then swaps the button background sprite to match.
    /// </summary>
    public void setReceiveAvailable(bool available)
    {
        receiveAvailable.SetActive(available);
        receiveDisable.SetActive(!available);
        receiveBtn.enabled = available;
        receiveBtn.GetComponent<Animator> ().enabled = available;

        if (available)
        {
            receiveBtnBg.spriteName = "btn_global_01";
        }
        else
        {
            receiveBtnBg.spriteName = "btn_global_06";
        }
    }
}
