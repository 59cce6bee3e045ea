/*
 * Manages the right-side event buttons: the daily mystery box, the challenge, the spin roulette
 * and the stage-clear event. Each show method sets a button's icon, label and effects from state
 * it is passed or reads from UIManager. The timed buttons run the static timeCheck coroutine,
 * which counts a label down and calls a callback at the end. Each timed button keeps its own
 * Coroutine field, and starting a new countdown stops the previous one first. Click handlers open
 * popups or send a request and act on the reply, and SortRightBtn stacks the visible buttons
 * downward.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PanelUIRight : MonoBehaviour
{
    public GameObject obj_Btns;
    public BadgeEvent obj_TodayBTNew;

    #region 2.1 add life
    public Transform challengeBtn;
    public Transform btBtn;
    public MysteryBoxEvent currentBoxState;
    public GameObject ingPanel;
    public GameObject mysteryBoxParticle;
    Coroutine mysteryBoxTimeCheck;
    Coroutine challengeTime;
    public GameObject stageClearBtn;
    public BTLabel stageClearTimeTxt;
    #endregion add life

    void Start()
    {

        // The roulette button starts hidden; showRouletteBtn decides when it appears.
        rouletteBtn.SetActive(false);

    }
    

    #region 2.1 mystery box
    public void onBtBoxClick()
    {
        Singleton<SoundManager>.instance.PlaySound("tap");

        // Grade 5 is tested first because getRequireCount returns int.MaxValue for it, so the key
        // test alone would always send it to the incomplete popup.
        int requireCount = getRequireCount(currentBoxState);
        if (currentBoxState.boxGrade == 5)
        {
            Singleton<PopupManager>.instance.Open<PopupBtBoxComplete>();
        }
        else if (currentBoxState.key < requireCount)
        {
            var popup = Singleton<PopupManager>.instance.Open<PopupBtBoxIncomplete>();
            popup.setPopup(currentBoxState);
        }
        else
        {
            // With enough keys the reward is claimed: the reply's box becomes the current state,
            // and the reward popup gets the returned grade minus one, e.g. 2 for a returned grade
            // of 3.
            ToS_btboxreward recv = new ToS_btboxreward();
            Singleton<NetworkManager>.instance.sendPacket(recv, (_res) =>
            {
                var res = _res as ToC_btboxreward;
                currentBoxState = res.box;
                var popup = Singleton<PopupManager>.instance.Open<PopupReward>();
                popup.setReward(currentBoxState.boxGrade - 1, res.reward, () =>
                {
                    // Once the reward popup's callback runs, the button is rebuilt from the
                    // returned box, which also restarts its countdown.
                    showMysteryBox(res.box);
                });
            });
        }
    }
    #endregion

    public void onSettingClick()
    {
        PopupSetting popup = Singleton<PopupManager>.instance.Open<PopupSetting>();
        popup.Init();
    }

    #region 2.1 mystery box-time
    public static int getRequireCount(MysteryBoxEvent boxState)
    {
        // Grades 0 to 4 map to G_BTBOX_01 to G_BTBOX_05 in order, e.g. grade 2 reads G_BTBOX_03's
        // sellcount.
        GachaPriceData gpd010101 = MasterData.instance.getGachaPriceData("G_BTBOX_01");
        GachaPriceData gpd010201 = MasterData.instance.getGachaPriceData("G_BTBOX_02");
        GachaPriceData gpd010301 = MasterData.instance.getGachaPriceData("G_BTBOX_03");
        GachaPriceData gpd010401 = MasterData.instance.getGachaPriceData("G_BTBOX_04");
        GachaPriceData gpd010501 = MasterData.instance.getGachaPriceData("G_BTBOX_05");
        // Any grade outside 0 to 4, including the final grade 5, keeps int.MaxValue, so no key
        // count can reach it.
        int requireCount = int.MaxValue;
        if (boxState.boxGrade == 0)
        {
            requireCount = gpd010101.sellcount;
        }
        else if (boxState.boxGrade == 1)
        {
            requireCount = gpd010201.sellcount;
        }
        else if (boxState.boxGrade == 2)
        {
            requireCount = gpd010301.sellcount;
        }
        else if (boxState.boxGrade == 3)
        {
            requireCount = gpd010401.sellcount;
        }
        else if (boxState.boxGrade == 4)
        {
            requireCount = gpd010501.sellcount;
        }
        return requireCount;
    }
    public void showMysteryBox(MysteryBoxEvent boxEvent)
    {
        currentBoxState = boxEvent; // 처리가 끝난 BOX 정보 받아옴 
        // The running box countdown is stopped first, so neither a refresh nor a null call leaves
        // an old timer to fire.
        if (mysteryBoxTimeCheck != null)
        {
            StopCoroutine(mysteryBoxTimeCheck);
            mysteryBoxTimeCheck = null;
        }
        // A null box, which the countdown's end also passes in, hides the button.
        if (currentBoxState == null)
        {
            btBtn.gameObject.SetActive(false);
        }
        else
        {
            GlobalDataManager.keyBoxGrade = boxEvent.boxGrade;

            btBtn.gameObject.SetActive(true);
            // box 아이콘 인덱스 설정하기
            Transform box_ = btBtn.Find("box");
            Transform countBg_ = btBtn.Find("CountBG");
            box_.gameObject.SetActive(true);
            countBg_.gameObject.SetActive(true);
            foreach (Transform child in box_)
            {
                child.gameObject.SetActive(false);
            }
            // The icon and background index is grade plus one, capped at 5: grade 0 uses
            // Today_box01 and IMG_BG_01, and grades 4 and 5 both use index 5.
            int index = currentBoxState.boxGrade + 1;
            if (currentBoxState.boxGrade == 5)
            {
                index--;
            }
            Transform onBox_ = box_.Find(string.Format("Today_box0{0}", index));
            onBox_.gameObject.SetActive(true);

            {
                Transform dock = ingPanel.transform.Find("Txt");
                BTLabel text = dock.GetComponent<BTLabel>();

                // This countdown has no label; it only hides the box, by calling
                // showMysteryBox(null), when rmnTime runs out.
                mysteryBoxTimeCheck = StartCoroutine(timeCheck(GOHelper.GetUnixTimeAtNow(), currentBoxState.rmnTime, null, () =>
                {
                    showMysteryBox(null);
                }));
                ingPanel.SetActive(true);

                int requireCount = getRequireCount(currentBoxState);
                if (boxEvent.boxGrade == 5)
                {
                    text.usingStrTable = true;
                    text.text = "TODAYS_BT_COMPLETE";
                    mysteryBoxParticle.gameObject.SetActive(false);

                }
                else if (requireCount <= currentBoxState.key)
                {
                    // Enough keys: the particle shows, the label asks for a tap, and a push entry
                    // for this grade is added unless ignorePushBoard is set.
                    mysteryBoxParticle.gameObject.SetActive(true);
                    text.usingStrTable = true;
                    text.text = "QUEST_EP_BTN_TAP";
                    //박스 완료 -> push
                    if (!Singleton<UIManager>.instance.ignorePushBoard)
                    {
                        PushBoard.PushData pushData = new PushBoard.PushData();
                        pushData.mysteryBoxGrade = boxEvent.boxGrade;
                        pushData.pushType = PushBoard.PushType.misteryBox;
                        EpisodeManager.pushBoard.addPush(pushData);
                    }
                }
                else
                {
                    text.usingStrTable = false;
                    // Otherwise the label shows raw progress, e.g. 3/10 for 3 keys against a
                    // sellcount of 10.
                    text.text = string.Format("{0}/{1}", currentBoxState.key, requireCount);
                    mysteryBoxParticle.gameObject.SetActive(false);

                }
            }
            // 배경 이미지
            for (int i = 1; i <= 5; i++)
            {
                // Of IMG_BG_01 to IMG_BG_05, only the one matching index stays active.
                string imgName = string.Format("OBJ_BG/IMG_BG_0{0}", i);
                Transform dock = ingPanel.transform.Find(imgName);
                if (i == index)
                {
                    dock.gameObject.SetActive(true);
                }
                else
                {
                    dock.gameObject.SetActive(false);
                }
            }

        }

    }

    #endregion

    #region 2.1 challenege

    public void showChallengeIcon(int rank, long remainTime)
    {
        challengeBtn.gameObject.SetActive(true);
        Transform first_ = challengeBtn.Find("Badge/First");
        Transform normal_ = challengeBtn.Find("Badge/Normal");
        // Rank 1 shows the First badge and every other rank the Normal badge with its number; rank
        // 0 shows an ellipsis with extra line spacing instead.
        first_.gameObject.SetActive(rank == 1);
        normal_.gameObject.SetActive(!(rank == 1));
        if (rank != 1)
        {
            UILabel rankText = normal_.Find("txt").GetComponent<UILabel>();
            if (rank == 0)
            {
                //등수없음 
                rankText.text = "...";
                rankText.spacingY = 10;
            }
            else
            {
                rankText.spacingY = 0;
                rankText.text = rank.ToString();
            }

        }

        Transform remain = challengeBtn.Find("Time/txt");
        BTLabel remainTime_ = remain.GetComponent<BTLabel>();
        // A new countdown starts on each call and replaces any earlier one.
        if (challengeTime != null)
        {
            StopCoroutine(challengeTime);
        }
        challengeTime = StartCoroutine(timeCheck(GOHelper.GetUnixTimeAtNow(), remainTime, remainTime_, () =>
        {
            showOffChallengeIcon();
        }));

    }
    /// <summary>
    /// Stops the challenge countdown and hides the button; it is also the end callback of that
    /// countdown.
    /// </summary>
    public void showOffChallengeIcon()
    {
        if (challengeTime != null)
        {
            StopCoroutine(challengeTime);
            challengeTime = null;
        }
        challengeBtn.gameObject.SetActive(false);
    }

    public static IEnumerator timeCheck(long startTime, long remainTime, BTLabel targetLabel, System.Action timeEnd)
    {
        while (true)
        {
            // Remaining time is derived from the fixed start time on every pass rather than
            // decremented, so uneven waits do not make it drift: with startTime 1000 and
            // remainTime 60, a pass at 1045 shows 15.
            long deltaTime = GOHelper.GetUnixTimeAtNow() - startTime;
            long currentRemainTime = remainTime - deltaTime;
            MathHelper.CustomTime converted = MathHelper.convertToCustomTime(currentRemainTime);
            if (targetLabel != null)
            {
                targetLabel.usingStrTable = false;
                targetLabel.text = StringHelper.convertTimeToStrDHMS(converted);
            }

            // The wait shrinks as the end nears: MathHelper.hourInSec plus 10 while whole days
            // remain, MathHelper.minInSec plus 3 while whole hours remain, and 1 second otherwise.
            float waitTime = 1;
            if (converted.day != 0)
            {
                waitTime = MathHelper.hourInSec + 10;
            }
            else if (converted.hour != 0)
            {
                waitTime = MathHelper.minInSec + 3;
            }
            else
            {
                waitTime = 1;
            }
            yield return new WaitForSeconds(waitTime);
            // The check runs after the wait, so once the remaining time reaches zero or below, the
            // loop waits one more time before it ends and calls timeEnd.
            if (currentRemainTime <= 0)
            {
                break;
            }
        }
        if (timeEnd != null)
        {
            timeEnd();
        }

    }
    public void onChallengeBtn()
    {

        ToS_challengescene toServer = new ToS_challengescene();
        Singleton<NetworkManager>.instance.sendPacket(toServer, (_res) =>
        {
            var recv = _res as ToC_challengescene;

            GlobalDataManager.challengeResponse = recv;
            Singleton<SceneManager>.instance.ChangeScene("Challenge");
        });
    }
    #endregion

    #region 2.1 stage clear event
    public void ShowStageClearEventBtn()
    {
        if (Singleton<UIManager>.instance.list_EventStageClearData.Count > 0)
        {
            stageClearBtn.SetActive(true);

            // Counts the events with clearFlag 1; when every event is cleared, the label shows the
            // completion string, and otherwise progress such as 2/5.
            int tempCountFlag = 0;
            for (int i = 0; i < Singleton<UIManager>.instance.list_EventStageClearData.Count; ++i)
            {
                if (Singleton<UIManager>.instance.list_EventStageClearData[i].clearFlag == 1)
                {
                    ++tempCountFlag;
                }
            }
            if (tempCountFlag == Singleton<UIManager>.instance.list_EventStageClearData.Count)
            {
                //완료 했을때
                stageClearTimeTxt.usingStrTable = true;
                stageClearTimeTxt.text = "TODAYS_BT_COMPLETE";
            }
            else
            {
                //진행중일때
                stageClearTimeTxt.usingStrTable = false;
                stageClearTimeTxt.text = tempCountFlag + "/" + Singleton<UIManager>.instance.list_EventStageClearData.Count;
            }
        }
        else
        {
            stageClearBtn.SetActive(false);
        }
     

    }
    public void onStageClearEventBtn()
    {
        PopupEventStageClearList popup = Singleton<PopupManager>.instance.Open<PopupEventStageClearList>();
   
        // Init gets the first event whose eventType is EV_STAGE_CLEAR; if there is none, the popup
        // stays open without Init.
        foreach (var ev in Singleton<UIManager>.instance.list_Event)
        {
            if (ev.Value.eventType.Equals("EV_STAGE_CLEAR"))
            {
                popup.Init(ev.Value);
                break;
            }
        }
    }

    #endregion

    #region 2.1 spin event

    public GameObject rouletteBtn;
    public BTLabel rouletteRemainLabel;
    Coroutine _rouletteTimeCheck;


    public void refreshRouletteBtnBadge(int flag)
    {

        GameObject badge = rouletteBtn.transform.Find("OBJ_EventBadge").gameObject;
        // The badge shows only for flag 1; any other value hides it.
        badge.SetActive(flag == 1);

    }
    public void rouletteTimeCheck(long startTime, long remainTime)
    {
        GameObject glowEffect = rouletteBtn.transform.Find("OpenEffect").gameObject;
        if (_rouletteTimeCheck != null)
        {
            StopCoroutine(_rouletteTimeCheck);
        }
        // When this countdown ends, the glow turns on, the label switches to the GO string, and a
        // roulette push is added without consulting ignorePushBoard.
        _rouletteTimeCheck = StartCoroutine(timeCheck(startTime, remainTime, rouletteRemainLabel, () =>
        {
            _rouletteTimeCheck = null;
            glowEffect.SetActive(true);
            rouletteRemainLabel.usingStrTable = true;
            rouletteRemainLabel.text = "EVENT_LG_BTN_GO";

            //push
            PushBoard.PushData pushData = new PushBoard.PushData();
            pushData.pushType = PushBoard.PushType.shooky;
            EpisodeManager.pushBoard.addPush(pushData, true);
        }));
        // The glow is turned off right after the countdown starts and stays off until it ends.
        glowEffect.SetActive(false);
    }
    public void showRouletteBtn(bool show, long remainTime, int completeFlag)
    {
        rouletteBtn.SetActive(show);
        GameObject glowEffect = rouletteBtn.transform.Find("OpenEffect").gameObject;
        // The badge is refreshed whether the button is being shown or hidden.
        refreshRouletteBtnBadge(completeFlag);
        if (show)
        {

            // active되는 시점에 시간이 0이면 시간표시대신 go를 보여줌 + badge
            if (remainTime <= 0)
            {
                // push
                if (!Singleton<UIManager>.instance.ignorePushBoard)
                {
                    PushBoard.PushData pushData = new PushBoard.PushData();
                    pushData.pushType = PushBoard.PushType.shooky;
                    EpisodeManager.pushBoard.addPush(pushData);
                }
                glowEffect.SetActive(true);
                rouletteRemainLabel.usingStrTable = true;
                rouletteRemainLabel.text = "EVENT_LG_BTN_GO";
            }
            else
            {
                rouletteRemainLabel.usingStrTable = false;
                // A positive remaining time starts the countdown from now; rouletteTimeCheck stops
                // any earlier one.
                rouletteTimeCheck(GOHelper.GetUnixTimeAtNow(), remainTime);
            }
        }
    }

    public void onRouletteBtn()
    {
        ToS_logineventscene toServer = new ToS_logineventscene();
        Singleton<NetworkManager>.instance.sendPacket(toServer, (_res) =>
        {
            var recv = _res as ToC_logineventscene;
            var rouletteEventPopup = Singleton<PopupManager>.instance.Open<PopupSpinEvent>();
            rouletteEventPopup.initSpinPopup(recv);
        });
    }
    #endregion

    /// <summary>
    /// Fixed top-to-bottom order for SortRightBtn; each name is looked up as a direct child of
    /// obj_Btns.
    /// </summary>
    List<string> list_RightBtnName = new List<string>()
    {
        "TodayBTBtn",
        "ChallengeBtn",
        "SpinEventBtn",
        "StageClearEventtBtn",
    };

    public void SortRightBtn()
    {
        //각 버튼마다의 높이값만큼 세팅
        float dis = 125f;
        float startY = 0f;
        // Buttons that exist and are themselves active are placed 125 apart from y 0 downward, and
        // hidden ones leave no gap: with ChallengeBtn hidden, TodayBTBtn sits at 0 and
        // SpinEventBtn at -125.
        for (int i = 0; i < list_RightBtnName.Count; i++)
        {
            Transform t = obj_Btns.transform.Find(list_RightBtnName[i]);
            if (t != null)
            {
                if (t.gameObject.activeSelf)
                {
                    t.localPosition = new Vector3(0, startY, 0);
                    startY -= dis;
                }
            }
        }
    }
}
