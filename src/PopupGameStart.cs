/*
 * Runs the pre-game popup for a normal stage or a challenge stage, then sends the packet that
 * starts the game and switches to the Ingame scene. The static sendStagePopup and
 * sendChallengePopup request stage data from the server, open the popup and call Init or
 * initForChallenge. Each of those toggles its own set of widgets, rebuilds the character and the
 * booster slots, and stores the response in GlobalDataManager and UIManager. Booster choices are
 * read back as GlobalDataManager flags by makeBoosterInfo when a start button is pressed. In the
 * stage path, showTutorial waits for SetUIMapData to set mapLoadComplete, then re-enables the
 * start buttons that Init disabled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;

public class PopupGameStart : MonoBehaviour
{
    /// <summary>
    /// Root visual of the popup; each init turns it on last, and closing turns it off.
    /// </summary>
    public GameObject screen;
    public GameObject obj_Inventory;
    public BTLabel txt_StageNum;
    public BTLabel txt_StageNumShadow;
    public BTLabel txt_ChallengeStageNum;
    public Transform mainCharacterPos;
    public Transform charPosWithoutMatching;
    public GameObject img_DayMatching;
    public BTLabel txt_CHASkillValue;
    public BTLabel txt_skillText;
    public UISprite missionIcon;
    public BTLabel missionCount;
    public GameObject mission;
    public GameObject missionChallenge;
    public GameObject quest;
    public GameObject questChallenge;
    public BottomFriendRank BottomFriendRank;
    public BTLabel txt_MissionComment;
    public BTLabel txt_QuestComment;
    public BTLabel questProgress;
    public UISprite img_RewardIcon;
    public BTLabel txt_RewardCount;
    public BTLabel boostDesc;
    public GameObject startBtn;
    public GameObject startBtnChallenge;

    public GameObject obj_EventStageClear;
    public UISprite img_EventStageClearShadow;
    public UISprite img_EventStageClearBg;
    public UISprite img_EventStageClearOutline;
    public BTLabel txt_EventStageClearTitle;
    public UISprite img_EventStageClearRewardIcon;
    public BTLabel txt_EventStageClearRewardCnt;

    public GameObject skillPanel;
    public GameObject dimmed;


    /// <summary>
    /// Blocks a second start tap while a start request is in flight; it is cleared when the heart
    /// check fails and after the challenge start response arrives.
    /// </summary>
    private bool b_Clicked;

    // 등장 연출
    public Animator popupAnim = null;

    /// <summary>
    /// Kept from the challenge popup response so SendChallengeStageStart can build its packet and
    /// fill GlobalDataManager before the scene change.
    /// </summary>
    private int challengeTempleteId;
    private int challengeStageId;
    private int timeLimit;

    /// <summary>
    /// Found lazily on the first highlight callback and then reused; highlighted objects are
    /// reparented under it.
    /// </summary>
    private Transform frontPanel = null;

    /// <summary>
    /// Requests the challenge popup data for the given event template and stage, stores it
    /// globally, sets the stage type, then opens this popup in challenge mode.
    /// </summary>
    public static void sendChallengePopup(ChallengeStageInfo info) {
        ToS_challengepopup challengpopup = new ToS_challengepopup();
        challengpopup.eventTplId = info.eventTplId;
        challengpopup.stage = info.stage;

        Singleton<NetworkManager>.instance.sendPacket(challengpopup, (ToC_Base _res) => {
            var challengpopupData = _res as ToC_challengepopup;
            GlobalDataManager.challengePopup = challengpopupData;
            Singleton<UIManager>.instance.stageType = challengpopupData.stageType;
            var popup = Singleton<PopupManager>.instance.Open<PopupGameStart>();
            popup.initForChallenge(challengpopupData,true);
        });
    }
    /// <summary>
    /// Fills the popup for a challenge stage: hides the normal stage widgets, shows the challenge
    /// ones, loads the buddy and item data from the response, and shows the time limit, best score
    /// and the user's rank among the challenge rankers.
    /// </summary>
    public void initForChallenge(ToC_challengepopup res, bool dimmed) {
        int challengeMyRank = GlobalDataManager.challengeResponse.challenge.myRank.rank;
        // A missing ranking list counts as zero rankers.
        int challengeTotalRankerCount = GlobalDataManager.challengeResponse.challenge.ranking == null ? 0 : GlobalDataManager.challengeResponse.challenge.ranking.Count;

        GlobalDataManager.b_ForceFail = false;
        this.challengeTempleteId = res.eventTplId;
        this.challengeStageId = res.stage;
        this.timeLimit = res.timeLimit;
        txt_StageNum.gameObject.SetActive(false);

        txt_StageNumShadow.gameObject.SetActive(false);
        mission.SetActive(false);

        txt_ChallengeStageNum.gameObject.SetActive(true);
        missionChallenge.SetActive(true);
        quest.SetActive(false);
        questChallenge.SetActive(true);
        startBtnChallenge.SetActive(true);
        startBtn.SetActive(false);

        // Drops booster selections left over from an earlier opening, so the description stack
        // starts empty.
        prevItemSetting.Clear();
        // The response stage is zero-based, so stage 0 is shown as STAGE 1.
        txt_ChallengeStageNum.text = Singleton<UIManager>.instance.StringAdder("STAGE ",  (res.stage + 1).ToString());

        Singleton<UIManager>.instance.list_Item = res.items;
        GlobalDataManager.UserData.playChaData = res.myBuddy;

        SetCharacter(res.curCharCode, false);
        Set_CHASkill(res.myBuddy);
        // Challenge stages never show the day-matching badge.
        set_dayMatching(0);

        UpdateInventory(true);

        Singleton<UIManager>.instance.onFinishedBuyItemAfterUse = null;
        // Replaces any earlier purchase callback so buying an item refreshes this popup's
        // inventory without resetting the chosen boosters.
        Singleton<UIManager>.instance.onFinishedBuyItemAfterUse = ItemBuyAfterUseCallBack;

        //Mission

        UISprite missionIcon = missionChallenge.transform.Find("IMG_Icon").GetComponent<UISprite>();
        // Both TIMELIMIT and COOLTIME use the time-attack icon; any other type leaves the icon
        // sprite as it was.
        if (res.stageType == "TIMELIMIT") //제한시간
        {
            missionIcon.spriteName = "icon_time_attack";
        }
        else if (res.stageType == "COOLTIME") { //아직 코드상 존재하지 않는 타임어택임.
            missionIcon.spriteName = "icon_time_attack";
        }
        UILabel txtMission = missionChallenge.transform.Find("TXT_Time").GetComponent<UILabel>();
        // The time limit is in seconds and is shown in minutes and seconds.
        txtMission.text = StringHelper.convertSecToMSstr(res.timeLimit);
        UILabel txtMissionScore = missionChallenge.transform.Find("score").GetComponent<UILabel>();

        // A score of 0 means no recorded play and is shown as "-".
        if (res.score == 0)
        {
            txtMissionScore.text = "-";
        }
        else {
            txtMissionScore.text = StringHelper.toMonetaryString(res.score);
        }
        UILabel txtRank = questChallenge.transform.Find("Rank").GetComponent<UILabel>();
        // Rank 0 is shown as "-"; otherwise it reads as "rank / total", with the rank in the
        // highlight colour and the NGUI [-] tag ending that colour.
        if (challengeMyRank == 0)
        {
            txtRank.text = "-";
        }
        else {
            txtRank.text = string.Format("[fff27d]{0} / [-]{1}",challengeMyRank,challengeTotalRankerCount);
        }

        this.screen.SetActive(true);
    }
    /// <summary>
    /// Boosters in the order the user switched them on; the last entry decides which description
    /// boostDesc shows.
    /// </summary>
    private List<ItemSetting> prevItemSetting = new List<ItemSetting>();

    /// <summary>
    /// Voice handle returned by the character's tap animation, stopped when the game starts or the
    /// popup closes.
    /// </summary>
    private string currentVoice = null;

    /// <summary>
    /// Blocks repeated quest list requests until the request's callback clears it.
    /// </summary>
    private bool b_Send = false;

    /// <summary>
    /// Requests stage info and opens this popup in stage mode; the callbacks and the next-stage
    /// flag are passed through to Init.
    /// </summary>
    public static void sendStagePopup(int stageNum, System.Action _openCallback = null, System.Action _closeCallback = null, bool b_NextStage = false)
    {
        ToS_stageinfo stageInfo = new ToS_stageinfo();
        // Packet fields are one-based and come from the user's current stage and episode, not from
        // the stageNum argument.
        stageInfo.stage = GlobalDataManager.UserData.userCurStage + 1;
        stageInfo.episode = GlobalDataManager.UserData.userCurEpisode + 1;

        Singleton<NetworkManager>.instance.sendPacket(stageInfo, (ToC_Base response) =>
        {
            Singleton<PopupManager>.instance.panelUITop.SetTopUI();

            var resGameStart = response as ToC_stageinfo;
            var popup = Singleton<PopupManager>.instance.Open<PopupGameStart>();
            popup.Init(resGameStart, stageNum, _openCallback, _closeCallback, b_NextStage);
        });
    }
    System.Action openCallback = null;
    System.Action closeCallback = null;
    /// <summary>
    /// Fills the popup for a normal stage: shows the stage widgets, stores the response (best
    /// score, tutorials, items, buddy, ranking), builds the character, map mission, skill,
    /// inventory and event bubble, then starts the coroutines that reveal the character and run the
    /// tutorial.
    /// </summary>
    public void Init(ToC_stageinfo resStageInfo, int stageNum, System.Action _openCallback = null, System.Action _closeCallback = null, bool b_NextStage = false)
    {
        GlobalDataManager.b_ForceFail = false;
        Singleton<SoundManager>.instance.PlaySound("popup_basic", false);
        if (EpisodeManager.pushBoard != null)
            EpisodeManager.pushBoard.reserveTurnOff();

        txt_ChallengeStageNum.gameObject.SetActive(false);
        missionChallenge.gameObject.SetActive(false);
        questChallenge.SetActive(false);
        startBtnChallenge.SetActive(false);

        txt_StageNum.gameObject.SetActive(true);
        txt_StageNumShadow.gameObject.SetActive(true);
        mission.SetActive(true);
        startBtn.SetActive(true);

        // Both start buttons stay unclickable until showTutorial has waited for the map load and
        // run the entrance tutorial.
        startBtn.GetComponent<UIButton>().enabled = false;
        startBtnChallenge.GetComponent<UIButton>().enabled = false;
        prevItemSetting.Clear();

        openCallback = _openCallback;
        closeCallback = _closeCallback;

        GlobalDataManager.bestScore = resStageInfo.score;

        TutorialManager.type2Tutorials = resStageInfo.tutorial;
        // The server sends charMatching as 0 or 1; only 1 counts as a match.
        GlobalDataManager.match_Character = resStageInfo.charMatching == 1;

        // 돌파 대비 저장
        Singleton<UIManager>.instance.stageType = resStageInfo.stageType;

        Singleton<UIManager>.instance.list_Item = resStageInfo.items;

        GlobalDataManager.UserData.playChaData = resStageInfo.myBuddy;

        // stageNum is zero-based here, while StageData.stage is one-based, hence the +1 below.
        Singleton<UIManager>.instance.lastOpenStageIndex = stageNum;


        // If several entries match, the last one wins; if none match, lastStageData keeps its
        // previous value.
        foreach (StageData sData in Singleton<UIManager>.instance.list_StageData)
        {
            if (stageNum + 1 == sData.stage)
                Singleton<UIManager>.instance.lastStageData = sData;
        }

        // The rank is reset to -1 only when the user is missing from the returned ranking;
        // otherwise stageMyRank is left as it was.
        bool b_ExistMyId = false;
        for (int i = 0; i < resStageInfo.ranking.Count; i++)
        {
            if (resStageInfo.ranking[i].userId == GlobalDataManager.UserData.userID)
                b_ExistMyId = true;
        }



        if (b_ExistMyId == false)
            Singleton<UIManager>.instance.stageMyRank = -1;

        // 보틈 탑 10위 리스트
        if (resStageInfo.ranking.Count > 0)
        {
            // Empties the list object held until now before the field is pointed at the server's
            // list.
            Singleton<UIManager>.instance.list_StageRankData.Clear();
            Singleton<UIManager>.instance.list_StageRankData = resStageInfo.ranking;

            // Guests get only the first ranking entry; other login types get the whole list.
            if (Singleton<UIManager>.instance.loginType == LOGINTYPE.GUEST)
            {
                BottomFriendRank.Set_Guest(resStageInfo.ranking[0]);
            }
            else {
                BottomFriendRank.Set_RankList(resStageInfo.ranking);
            }
        }
        else
            BottomFriendRank.Set_NoFriend();

        txt_StageNum.Format("COM_STAGENUM", stageNum + 1);
        txt_StageNumShadow.Format("COM_STAGENUM", stageNum + 1);

        SetCharacter(GlobalDataManager.UserData.userCharCode, resStageInfo.charMatching == 0 ? false : true);

        SetUIMapData();

        Set_CHASkill(resStageInfo.myBuddy);

        set_dayMatching(resStageInfo.charMatching);

        UpdateInventory(true);

        Singleton<UIManager>.instance.onFinishedBuyItemAfterUse = null;
        Singleton<UIManager>.instance.onFinishedBuyItemAfterUse = ItemBuyAfterUseCallBack;

        StartCoroutine(SetEventStageClearInfo(stageNum + 1));
        // The new character stays hidden for one frame, and showCharacter turns it back on.
        main_CHA.gameObject.SetActive(false);

        // The open callback runs before the screen is shown.
        if(openCallback != null)
            openCallback();
        screen.SetActive(true);

        StartCoroutine(showCharacter());
        StartCoroutine(showTutorial());
    }

    /// <summary>
    /// Shows the character one frame after Init so that it appears only once the popup is visible.
    /// </summary>
    IEnumerator showCharacter()
    {
        yield return null; // character 우선순위 상 modalblock 보다 우선되므로 한프레임 기다림
        main_CHA.gameObject.SetActive(true);
    }

    /// <summary>
    /// Waits until SetUIMapData has loaded the level, passes the mission count to the tutorial, and
    /// shows the entrance tutorial. It then enables the start buttons and, a frame later, the
    /// appear animator.
    /// </summary>
    IEnumerator showTutorial()
    {
        yield return new WaitUntil(() => mapLoadComplete);
        TutorialManager.missionCount = levelData.missionParam;

        
        /// false면 개별 오브젝트 true면 popup전체
        TutorialManager.showTutorialPopup(TutorialManager.Type2AppearType.ENTERANCE_OPEN, (objName, isHighlight) =>
        {
            // In the Ingame scene the highlight is left to GameManager and no popup object is
            // moved.
            if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Ingame")
            {
                GameManager.instance.highlightObj(objName, isHighlight);
                return;
            }

            if (frontPanel == null)
                frontPanel = GameObject.Find("PopupManager/FrontPanel").transform;
            // A highlighted object moves under the front panel; when the highlight ends it returns
            // to the parent recorded by an earlier highlight call for the same name.
            var parent = isHighlight ? frontPanel : parents[objName];

            if (objName == "ENT_MISSION")
            {
                // Only the first call for a name records the parent, so a later call made while
                // the object sits under the front panel does not overwrite it.
                if (!parents.ContainsKey(objName))
                        parents[objName] = mission.transform.parent;
                mission.transform.SetParent(parent);
                mission.transform.Find("Highlight").gameObject.SetActive(isHighlight);
                GOHelper.toggleActiveTwice(mission);
            }
            else if (objName == "ENT_CHAR")
            {
                if (!parents.ContainsKey(objName))
                    parents[objName] = mainCharacterPos.parent;
                mainCharacterPos.SetParent(parent);
                GOHelper.toggleActiveTwice(mainCharacterPos);
            }
            else if (isBooster(objName))
            {
                var obj = getBoosterBtnObj(objName);
                if (obj != null && !parents.ContainsKey(objName))
                    parents[objName] = obj.transform.parent;
                if (obj == null)
                {
                    // When a booster slot is not found among the cached slots by type, it is
                    // looked up among the front panel's children, where an earlier highlight moved
                    // it; if it is not there either, nothing is moved.
                    var settings = frontPanel.GetComponentsInChildren<ItemSetting>();
                    foreach(var setting in settings)
                    {
                        if (setting.itemType.ToString() == objName)
                        {
                            obj = setting.gameObject;
                            break;
                        }
                    }
                    if (obj == null)
                        return;
                }
                obj.transform.SetParent(parent);
                GOHelper.toggleActiveTwice(obj);
            }

        });

        
        // Re-enables the buttons that Init disabled, after the tutorial popup has been requested.
        startBtn.GetComponent<UIButton>().enabled = true;
        startBtnChallenge.GetComponent<UIButton>().enabled = true;
        yield return null;
        popupAnim.enabled = true;
    }

    /// <summary>
    /// True only for the four booster codes listed below; this is how the tutorial callback tells
    /// booster slots apart from the mission and character targets.
    /// </summary>
    public static bool isBooster(string name)
    {
        //plusTime, superBomb, doubleBlock, swap
        if (name == "BS_ADDTURN" ||
            name == "BS_DBLBLOCK" ||
            name == "BS_CTBOMB" ||
            name == "BS_SWAP")
            return true;
        return false;
    }

    /// <summary>
    /// 캐릭터 생성 겸 초기화
    /// </summary>
    private void SetCharacter(string charCode, bool isDayMatching)
    {
        // Destroys any character from an earlier opening before creating a new one, so only one is
        // ever attached.
        if (main_CHA != null)
        {
            Destroy(main_CHA.gameObject);
        }

        Transform tr = (isDayMatching == true) ? mainCharacterPos : mainCharacterPos;

        // The character's sorting order is set one above the popup panel so that it draws over the
        // panel.
        int sortingOrder = gameObject.GetComponent<UIPanel>().sortingOrder;
        // 스파인 로딩
        main_CHA = GOHelper.InstantiateCharacter(charCode, tr, new Vector3(-130f, 98f, 0), new Vector3(.45f, .45f, 0), sortingOrder + 1);

        var main_CHA_Mesh= main_CHA.GetComponent<MeshRenderer>();

        // The badge is placed from the mesh's world bounds: 0.05 units above the character's
        // height and 0.1 units to the left of its pivot.
        float characterHieght =main_CHA_Mesh.bounds.size.y;

        var imgMatching_Pos = main_CHA.transform.position;
        imgMatching_Pos.y += characterHieght + 0.05f;
        imgMatching_Pos.x -= 0.1f;

        img_DayMatching.transform.position = imgMatching_Pos;
        GOHelper.setLayerRecursive(main_CHA.gameObject, LayerMask.NameToLayer("PopupLayer"));
    }

    /// <summary>
    /// Wraps the user's zero-based current stage onto the episode's level list and makes it
    /// one-based. For example, stage 12 with 10 levels gives 12 % 10 + 1 = 3.
    /// </summary>
    public static int computeMapIndex()
    {
        int mapIndex = (GlobalDataManager.UserData.userCurStage % Singleton<UIManager>.instance.mapData.levels.Count) + 1;

        return mapIndex;
    }

    /// <summary>
    /// Set by SetUIMapData; showTutorial waits on it before it runs.
    /// </summary>
    bool mapLoadComplete;
    Level levelData;
    /// <summary>
    /// Loads the current episode file from persistent data in a single synchronous step, takes the
    /// level at the computed map index, and shows its mission icon, goal text and target count.
    /// </summary>
    void SetUIMapData()
    {
        GlobalDataManager.mapIndex = computeMapIndex();

        // The name "EpisodeTest" is kept as it is; any other name is rebuilt from the one-based
        // current episode, e.g. episode index 0 gives "Episode1".
        if(!GlobalDataManager.episodeFilename.Equals("EpisodeTest"))
        {
            GlobalDataManager.episodeFilename = string.Format("Episode{0}", (GlobalDataManager.UserData.userCurEpisode + 1));
        }

        if (GlobalDataManager.episodeFilename.Equals("EpisodeTest"))
        {
            ThemeFile file = new ThemeFile();
            file.loadFromPersistentDataSync(string.Format("{0}.ep", "EpisodeTest"));
            levelData = file.GetLevel(GlobalDataManager.mapIndex);
            file = null;
        }
        else
        {
            ThemeFile file = new ThemeFile();
            file.loadFromPersistentDataSync(string.Format("{0}.ep", GlobalDataManager.episodeFilename));
            levelData = file.GetLevel(GlobalDataManager.mapIndex);
            file = null;
        }

        EN_CND missionType = EnumConverter.dataToMission(levelData.mission);
        var spriteName = MissionUI.getGoalSpriteName(missionType);
        missionIcon.spriteName = spriteName;
        txt_MissionComment.text = MissionUI.getGaolStringKey(missionType);
        missionCount.text = string.Format("x {0}", levelData.missionParam);
        // Set last, so showTutorial resumes only after levelData is filled.
        mapLoadComplete = true;
    }

    /// <summary>
    /// Returns the score bonus for the character's stored tier and level.
    /// </summary>
    public static float computeSkillScoreBonus(CharacterData data)
    {
        float bonus = 0;

        bonus = computeSkillScoreBonus(data.tierNo, data.level);
        return bonus;
    }

    /// <summary>
    /// Master grade values are stored in units of 1/10000. For example, basicbonus 500 and
    /// lvlupbonus 100 at level 3 give 0.05 + 2 * 0.01 = 0.07. An unknown tier gives 0.
    /// </summary>
    public static float computeSkillScoreBonus(int _tier, int _level)
    {
        GradeData gdata = MasterData.instance.GetCharGradeData(_tier);

        if (gdata == null)
            return 0f;

        float _basicBonus = gdata.basicbonus / 10000.0f;
        float _lvUpBonus = gdata.lvlupbonus / 10000.0f;

        return _basicBonus + (_level - 1) * _lvUpBonus;
    }

    void set_dayMatching(int _dayMatching)
    {
        // Only a value of 1 shows the badge; any other value hides it.
        if (_dayMatching == 1)
        {
            img_DayMatching.SetActive(true);
        }
        else
        {
            img_DayMatching.SetActive(false);
        }
    }
    /// <summary>
    /// Shows the character's score bonus and skill text. The level is derived from the character's
    /// exp and tier; if that exceeds the maximum allowed by the breakthrough count, the stored
    /// level is used instead.
    /// </summary>
    void Set_CHASkill(CharacterData data)
    {
        int myCharacterLevel = MasterData.instance.getLevel((int)data.exp, (int)data.tierNo);
        int breakthroughLevel = MasterData.instance.getMaxLv(data.tierNo, (int)data.breakCount);

        float bonus = computeSkillScoreBonus((int)data.tierNo, myCharacterLevel);
        if (myCharacterLevel > breakthroughLevel)
            bonus = computeSkillScoreBonus((int)data.tierNo, (int)data.level);

        txt_CHASkillValue.Format("CHAR_SCORE_BONUS", bonus);
        MasterData.instance.setSkillData(txt_skillText, data.charCode, data.breakCount);
    }
    /// <summary>
    /// Rebuilds the booster slots from the items in UIManager. Only items whose code starts with
    /// "BS" and whose useFlag is nonzero are kept. They fill the slots in order, and every slot
    /// beyond them is locked. A reset also clears all four booster flags.
    /// </summary>
    void UpdateInventory(bool _reset)
    {
        //레벨 들어갈때 아이템 상태 리셋을 위한 GlobalVariables
        if (_reset == true)
        {
            // These flags are what makeBoosterInfo reads when the start packet is built.
            GlobalDataManager.plus3 = false;
            GlobalDataManager.boosterDoubleBlk = false;
            GlobalDataManager.superBomb = false;
            GlobalDataManager.swap = false;
        }
        list_BSList.Clear();
        foreach (ItemInfoPopup item in Singleton<UIManager>.instance.list_Item)
        {
            if (item.itemCode.StartsWith("BS") == false)
                continue;

            if (item.useFlag == 0)
                continue;

            list_BSList.Add(item);
        }

        // The slot components are collected once from the inventory object and reused on later
        // refreshes.
        if (items == null)
        {
            items = obj_Inventory.GetComponentsInChildren<ItemSetting>();
        }

        //현재 장착한 부스터 X
        if (list_BSList.Count == 0)
        {
            foreach (ItemSetting item in items)
            {
                item.itemType = ITEM_CODE.LOCK;
                item.SetLock();
            }

            boostDesc.text = "POP_INTOGAME_NOBOOSTER";
            return;
        }

        //부스터를 장착하고 있다
        boostDesc.text = "POP_INTOGAME_TAPBOOSTER";
        int index = 0;
        foreach (ItemSetting item in items)
        {
            //아이템이 존재
            if (index < list_BSList.Count)
            {
                // The callback receives false when the slot is switched on and true when it is
                // switched off; it keeps prevItemSetting in step and shows the description of the
                // most recent booster still on.
                item.Init(list_BSList[index].itemCode, (bool disable) =>
                {
                    if (disable == false)
                    {
                        boostDesc.gameObject.SetActive(true);
                        prevItemSetting.Add(item);

                        #region 시연 판단
                        refreshBoosterDesc(item.itemType);
                        #endregion
                    }
                    else
                    {
                        prevItemSetting.Remove(item);
                        // When the last selection is removed, the text falls back to the
                        // tap-a-booster prompt.
                        if (prevItemSetting.Count != 0)
                        {
                            boostDesc.gameObject.SetActive(true);
                            ItemSetting data = prevItemSetting[prevItemSetting.Count - 1];
                            refreshBoosterDesc(data.itemType);
                        }
                        else
                            boostDesc.text = "POP_INTOGAME_TAPBOOSTER";
                    }

                });
                index++;
            }
                //아이템이 없음
            else
            {
                item.itemType = ITEM_CODE.LOCK;
                item.SetLock();
                index++;
            }
        }
    }

    /// <summary>
    /// Runs after an item purchase; it keeps the current booster flags (no reset) while the new
    /// amounts fill the slots, then refreshes the top bar if one exists.
    /// </summary>
    void ItemBuyAfterUseCallBack()
    {
        this.UpdateInventory(false);

        if (Singleton<PopupManager>.instance.panelUITop != null)
            Singleton<PopupManager>.instance.panelUITop.SetTopUI();
    }

    /// <summary>
    /// Returns the slot whose current item type name equals the code, or null when no cached slot
    /// matches.
    /// </summary>
    public GameObject getBoosterBtnObj(string boosterCode)
    {
        foreach (ItemSetting item in items)
        {
            if (item.itemType.ToString() == boosterCode)
            {
                return item.gameObject;
            }
        }

        return null;
    }

    /// <summary>
    /// Codes other than the five listed leave the description text unchanged.
    /// </summary>
    void refreshBoosterDesc(ITEM_CODE itemType)
    {
        if (itemType == ITEM_CODE.BS_ADDTURN)
            boostDesc.text = "BS_ADDTURN_DESC";
        else if (itemType == ITEM_CODE.BS_CTBOMB)
            boostDesc.text = "BS_CTBOMB_DESC";
        else if (itemType == ITEM_CODE.BS_DBLBLOCK)
            boostDesc.text = "BS_DBLBLOCK_DESC";
        else if (itemType == ITEM_CODE.BS_KINGHAM)
            boostDesc.text = "BS_KINGHAM_DESC";
        else if (itemType == ITEM_CODE.BS_SWAP)
            boostDesc.text = "BS_SWAP_DESC";
    }

    private void SetQuestInfo(int _curValue, int _maxValue, int _rewardCount)
    {
        // Shows progress in the highlight colour, e.g. 3 of 10 as "3 / 10".
        questProgress.text = string.Format("[fff27d]{0} /[-] {1}", _curValue, _maxValue);
        txt_RewardCount.text = _rewardCount.ToString();
    }

    /// <summary>
    /// Shows the event reward bubble only for a stage with a matching entry that is not yet cleared
    /// (clearFlag other than 1), then sizes the bubble to its labels.
    /// </summary>
    private IEnumerator SetEventStageClearInfo(int _stageNum)
    {

        EventStageClearData eventData = null;
        foreach(EventStageClearData ecData in Singleton<UIManager>.instance.list_EventStageClearData)
        {
            if(ecData.stage == _stageNum)
            {
                eventData = ecData;
                break;
            }
        }

        // Hidden by default, so a stage with no event entry shows no bubble.
        obj_EventStageClear.gameObject.SetActive(false);

        if(eventData != null)
        {
            if(eventData.clearFlag == 1)
            {
                obj_EventStageClear.gameObject.SetActive(false);
            }
            else
            {
                obj_EventStageClear.gameObject.SetActive(true);

                txt_EventStageClearRewardCnt.text = string.Format("x{0}", StringHelper.toMonetaryString(eventData.rewardCount) );

                GOHelper.SetIcon(img_EventStageClearRewardIcon, eventData.rewardType);
            }
        }

        // Waits for the frame to finish so the labels' printed sizes reflect the text just set
        // before they are measured.
        yield return new WaitForEndOfFrame();

        // For example, a 100-unit title and a 40-unit count give 76 + 50 + 20 = 146, so the
        // background spans from -73 across 146 units, centred on the bubble.
        float bubbleBgWidth = 76f + txt_EventStageClearTitle.printedSize.x * 0.5f + txt_EventStageClearRewardCnt.printedSize.x * 0.5f;

        img_EventStageClearBg.SetRect(  -bubbleBgWidth * 0.5f, -19f, bubbleBgWidth, 40f);
        // The outline is one unit larger on each side than the background, and the shadow sits
        // four units lower.
        img_EventStageClearOutline.SetRect(-bubbleBgWidth * 0.5f - 1f, -20f, bubbleBgWidth + 2f, 42f);
        img_EventStageClearShadow.SetRect(-bubbleBgWidth * 0.5f, -23f, bubbleBgWidth, 42f);
        txt_EventStageClearTitle.transform.localPosition = new Vector3(-bubbleBgWidth * 0.5f + 10f, 0f, 0f);
        img_EventStageClearRewardIcon.transform.localPosition = new Vector3(txt_EventStageClearTitle.transform.localPosition.x + txt_EventStageClearTitle.printedSize.x * 0.5f + 10f, 0f, 0f);
        txt_EventStageClearRewardCnt.transform.localPosition = new Vector3(img_EventStageClearRewardIcon.transform.localPosition.x + img_EventStageClearRewardIcon.localSize.x, 0f, 0f);
    }

    public void Clicked_SkillClose()
    {
        skillPanel.gameObject.SetActive(false);
    }

    public void Clicked_Skill()
    {
        skillPanel.gameObject.SetActive(true);
    }
    
    public void Clicked_Auto()
    {
    }

    public void Clicked_Change()
    {
    }

    /// <summary>
    /// Starts a challenge stage. It checks the heart count only; infinite heart time is not
    /// considered here. With no hearts it opens the heart purchase popup instead and clears the
    /// click guard.
    /// </summary>
    public void Clicked_Start_Challenge() {
        if (b_Clicked == true)
        {
            return;
        }
        b_Clicked = true;


        if (GlobalDataManager.UserData.userHeart <= 0)
        {
                    PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem>(false);
                    popup.Init(SYSTEMPOPUP_TYPE.INGAME_BUY_CASH, false, 3f, null, (GameObject obj) =>
                    {
                        // 아직 사용하지 않은 패킷들 수신
                        MasterData.instance.GetListSellData("HEART");

                        // 팝업상점 호출
                        PopupGoods goodsPopup = Singleton<PopupManager>.instance.Open<PopupGoods>(false);
                        goodsPopup.Init(GoodsTableType.HEART);
                    });

                    popup.SetBuyCash("HEART", (GameObject obj) =>
                    {
                        // Buying hearts from the system popup closes this popup, hides the screen
                        // and destroys the character.
                        Singleton<PopupManager>.instance.Close(this.gameObject, 0, () =>
                        {
                            screen.SetActive(false);

                            if (main_CHA != null)
                            {
                                Destroy(main_CHA.gameObject);
                            }
                        }, false);
                    });

            b_Clicked = false;
            return;
        }
        SendChallengeStageStart();
    }
    /// <summary>
    /// Copies the server's amounts into the matching item entries in UIManager by item code; codes
    /// not in the list are ignored, and a null list does nothing.
    /// </summary>
    private void refreshUserItemCount(List<ItemInfo> boosters) {
        if (boosters == null)
        return;

        foreach (ItemInfoPopup userItemInfo in Singleton<UIManager>.instance.list_Item) {
            foreach (ItemInfo guestItemInfo in boosters) {
                if (userItemInfo.itemCode == guestItemInfo.itemCode) {
                    userItemInfo.itemAmount = guestItemInfo.itemAmount;
                }
            }
        }
    }
    /// <summary>
    /// Builds one entry with amount 1 for each booster flag that is set, in the order add-turn,
    /// bomb, double-block, swap; with no flags set it returns an empty list.
    /// </summary>
    private List<ItemInfo> makeBoosterInfo() {
        List<ItemInfo> boosterInfo = new List<ItemInfo>();

        if (GlobalDataManager.plus3)
        {
            ItemInfo booster = new ItemInfo();
            booster.itemCode = ITEM_CODE.BS_ADDTURN.ToString();
            booster.itemAmount = 1;

            boosterInfo.Add(booster);
        }

        if (GlobalDataManager.superBomb)
        {
            ItemInfo booster = new ItemInfo();
            booster.itemCode = ITEM_CODE.BS_CTBOMB.ToString();
            booster.itemAmount = 1;

            boosterInfo.Add(booster);
        }

        if (GlobalDataManager.boosterDoubleBlk)
        {
            ItemInfo booster = new ItemInfo();
            booster.itemCode = ITEM_CODE.BS_DBLBLOCK.ToString();
            booster.itemAmount = 1;

            boosterInfo.Add(booster);
        }

        if (GlobalDataManager.swap)
        {
            ItemInfo booster = new ItemInfo();
            booster.itemCode = ITEM_CODE.BS_SWAP.ToString();
            booster.itemAmount = 1;

            boosterInfo.Add(booster);
        }
        return boosterInfo;
    }
    /// <summary>
    /// Starts a normal stage, or opens the heart purchase popup when the user has no hearts and no
    /// infinite heart time left.
    /// </summary>
    public void Clicked_Start()
    {
        if (b_Clicked == true)
        {
            return;
        }
        b_Clicked = true;

        // The remaining infinite time is the stored time minus the seconds since the last packet
        // update. For example, 600 stored with 700 seconds elapsed leaves -100, so the purchase
        // popup opens.
        if (GlobalDataManager.UserData.userHeart <= 0 && GlobalDataManager.UserData.userinfHeartTime - (int)(GOHelper.GetUnixTimeAtNow() - GlobalDataManager.UserData.packetUpdTime) <= 0)
        {
                    PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem>(false);
                    popup.Init(SYSTEMPOPUP_TYPE.INGAME_BUY_CASH, false, 3f, null, (GameObject obj) =>
                    {
                        // 아직 사용하지 않은 패킷들 수신
                        MasterData.instance.GetListSellData("HEART");

                        // 팝업상점 호출
                        PopupGoods goodsPopup = Singleton<PopupManager>.instance.Open<PopupGoods>(false);
                        goodsPopup.Init(GoodsTableType.HEART);
                    });

                    popup.SetBuyCash("HEART", (GameObject obj) =>
                    {
                        Singleton<PopupManager>.instance.Close(this.gameObject, 0, () =>
                        {
                            screen.SetActive(false);

                            if (main_CHA != null)
                            {
                                Destroy(main_CHA.gameObject);
                            }

                            // In the Episode scene the friend ranking is requested again after
                            // this popup closes.
                            if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.Equals("Episode"))
                                PopupFriendRank.sendFriendRanking();
                        }, false);
                    });

            b_Clicked = false;
            return;
        }

        Singleton<SoundManager>.instance.StopSound(currentVoice);
        SendStageStartPacket();
    }
    /// <summary>
    /// Sends the stage start request with the chosen boosters. On the response it stores skill fail
    /// count, mystery-box state and coin total, updates item amounts, then loads the Ingame scene.
    /// </summary>
    void SendStageStartPacket()
    {
        // 보유 부스터 리스트
        ToS_stagestart stagestart = new ToS_stagestart();
        stagestart.restartFlag = 0;         // 게임을 재시작 하는 경우 1, 신규는 0
        stagestart.episode = GlobalDataManager.UserData.userCurEpisode + 1;
        stagestart.stage = GlobalDataManager.UserData.userCurStage + 1;

        // 사용하려는 부스터 목록
        List<ItemInfo> list_BoosterUseInfo = makeBoosterInfo();

        //튜토리얼에서 강조된 부스터는 아이템에서 1개를 공제함
        foreach (ItemInfo subs in list_BoosterUseInfo)
        {
            bool highlightTutorial = TutorialManager.existHighlightObject(TutorialManager.Type2AppearType.ENTERANCE_OPEN, subs.itemCode);
            // A booster highlighted in the entrance tutorial is sent with amount 1 - 1 = 0.
            if (highlightTutorial)
                subs.itemAmount--;
        }
        stagestart.boosters = list_BoosterUseInfo;

        // 패킷 전송
        Singleton<NetworkManager>.instance.sendPacket(stagestart, (ToC_Base response) =>
        {
            list_BoosterUseInfo.Clear();

            ToC_stagestart resStageStart = response as ToC_stagestart;

            GlobalDataManager.skillFailCount = resStageStart.skillFailCount;
            // inMysteryBoxEvent of 1 turns key block generation on; any other value turns it off.
            GlobalDataManager.keyBlockGen = resStageStart.inMysteryBoxEvent == 1 ? true :false ;
            GlobalDataManager.beforeGameStartMyCoin = resStageStart.chargedCoin + resStageStart.freeCoin;
            refreshUserItemCount(resStageStart.boosters);
            Singleton<SceneManager>.instance.ChangeScene("Ingame", null);
        });
    }

    /// <summary>
    /// Sends the challenge start request, then points the episode file, map index, time limit and
    /// template id at the challenge before the scene change.
    /// </summary>
    void SendChallengeStageStart()
    {
        ToS_challengestart cstagestart = new ToS_challengestart();

        // 사용하려는 부스터 목록
        List<ItemInfo> bList = makeBoosterInfo();

        cstagestart.boosters = bList;
        cstagestart.eventTplId = this.challengeTempleteId;
        cstagestart.stage = this.challengeStageId;

        Singleton<NetworkManager>.instance.sendPacket(cstagestart, (ToC_Base _res) => {
            var res = _res as ToC_challengestart;
            refreshUserItemCount(res.boosters);

            // The episode file name is built from the template id, e.g. id 5 gives "Challenge5".
            GlobalDataManager.episodeFilename = string.Format("Challenge{0}",this.challengeTempleteId);
            GlobalDataManager.mapIndex = this.challengeStageId;
            GlobalDataManager.timeLimit = this.timeLimit;
            GlobalDataManager.eventTplId = this.challengeTempleteId;
            GlobalDataManager.beforeGameStartMyCoin = res.chargedCoin + res.freeCoin;

            Singleton<SceneManager>.instance.ChangeScene("Ingame", null);
            b_Clicked = false;
        });
    }

    /// <summary>
    /// Opens the quest list for the one-based current episode; repeated taps are ignored until the
    /// request's callback runs.
    /// </summary>
    public void Clicked_Quest()
    {
        if (b_Send == true)
        {
            return;
        }
        b_Send = true;

        PopupQuestList.sendEpisodeQuest(GlobalDataManager.UserData.userCurEpisode + 1, () => { b_Send = false; });
    }

    public void Clicked_Close()
    {
        Singleton<SoundManager>.instance.StopSound(currentVoice);
        Singleton<PopupManager>.instance.Close(this.gameObject, 0.0f);
    }

    /// <summary>
    /// Stops the appear animator so that the next opening can start it again, hides the screen,
    /// destroys the character and runs the close callback passed to Init.
    /// </summary>
    public void onPopupClose()
    {
        popupAnim.enabled = false;
        screen.SetActive(false);

        if (main_CHA != null)
        {
            Destroy(main_CHA.gameObject);
        }

        if (closeCallback != null)
            closeCallback();
    }

    /// <summary>
    /// Plays the non-looping TODAY animation with its voice, keeps the voice handle for StopSound,
    /// and queues a looping IDLE animation afterwards on track 0.
    /// </summary>
    public void Clicked_Cha()
    {
        if (main_CHA == null)
            return;
        
        currentVoice = GOHelper.setCharacterAnimation(main_CHA, "TODAY", false, true, 0);
        main_CHA.state.AddAnimation(0, "IDLE", true, 0f);
    }


    /// <summary>
    /// Current Spine character; SetCharacter replaces it, and closing or a heart purchase destroys
    /// it.
    /// </summary>
    SkeletonAnimation main_CHA = null;

    #region inventory

    /// <summary>
    /// Booster slot components cached by UpdateInventory and searched by getBoosterBtnObj.
    /// </summary>
    ItemSetting[] items = null;

    List<ItemSetting> list_Items = null;

    /// <summary>
    /// 유저 보유중인 인벤토리
    /// </summary>
    List<ItemInfoPopup> list_BSList = new List<ItemInfoPopup>();

    #endregion

    /// <summary>
    /// Original parents of objects the tutorial moves under the front panel, keyed by tutorial
    /// target name.
    /// </summary>
    private Dictionary<string, Transform> parents = new Dictionary<string, Transform>();
}
