/*
 * Builds the challenge scene on Awake from the response stored in
 * GlobalDataManager.challengeResponse. It sets up the top panel and sound, shows only the stage
 * layout whose name equals the stage count, and wires each stage button and score tooltip. It then
 * fills the player's rank row and one instantiated row per ranker, and starts a countdown of the
 * remaining time. The static setBadge and setRankItem draw a rank row. Stage clicks go through
 * onStageClick to the game start popup, and onCloseBtn clears the stored responses and moves to
 * the Episode scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ChallengeUI : MonoBehaviour
{
	public BTLabel remainTimeLabel;
	public Transform stageRoot;
	public Transform scrollParent;
	public UIDraggableCamera dragCam;
	public GameObject rewardPopup;

	/// <summary>
	/// Copied from GlobalDataManager.challengeResponse in Awake, which dereferences it directly, so
	/// that response must be set before this component wakes.
	/// </summary>
	ToC_challengescene res;
	Transform stageParent;


	// Use this for initialization
	public void Awake()
	{
        res = GlobalDataManager.challengeResponse;
        PopupManager pm = Singleton<PopupManager>.instance;
        pm.initPopupManager();
        pm.showTopPanel(true);
        pm.panelUITop.showCoin(false);
        pm.panelUITop.showHeart(true);
        pm.panelUITop.showRuby(false);
        Singleton<SoundManager>.instance.importChallengeSceneSound();
        // The background music starts only after the loading popup closes, which Awake does as its
        // last step.
        Singleton<SceneManager>.instance.setLoadingPopupClose(() => {
            Singleton<SoundManager>.instance.PlayBGM("bgm_cl_home", true);
        });
        // Hides every layout first so only the one matching the stage count ends up active.
        foreach (Transform child in stageRoot)
		{
			child.gameObject.SetActive(false);
		}


		// The layout child is named after the stage count: 5 stages selects child "5", whose stage
		// children are named "0" to "4".
		stageParent = stageRoot.Find(res.challenge.stages.Count.ToString());
        stageParent.gameObject.SetActive(true);

		for (int i = 0; i < res.challenge.stages.Count; i++)
		{
			ChallengeStageInfo stage = res.challenge.stages[i];

			Transform stageTrans = stageParent.Find(i.ToString());
			BTButton btn = stageTrans.GetComponent<BTButton>();

			// The handler reads the clicked button's name at click time instead of capturing i, so
			// each stage object's name must parse as its stage index.
			btn.onClick.Add(new EventDelegate(() =>
			{
				UIButton button = UIButton.current;
                int index = int.Parse(button.name);
                onStageClick(index);
            }));

            // A score of 0 shows the inactive look and gets no tooltip.
            stageTrans.Find("active").gameObject.SetActive(stage.score != 0);
            stageTrans.Find("inactive").gameObject.SetActive(stage.score == 0);

            if (stage.score > 0)
			{
				Transform inawaku = stageTrans.Find("active/Tooltip/Tooltip_body");
                var imageButton = inawaku.GetComponent<UISprite>();

                BTLabel number = inawaku.Find("Num_Label").GetComponent<BTLabel>();
				number.text = StringHelper.toMonetaryString(stage.score);
				Bounds numberBnd = number.CalculateBounds();
				Vector3 numberScale = numberBnd.size;
				numberScale.x *= number.transform.localScale.x;
				numberScale.y *= number.transform.localScale.y;

				BTLabel score = inawaku.Find("Score_Label").GetComponent<BTLabel>();
				Bounds scoreBnd = score.CalculateBounds();
				Vector3 scoreScale = scoreBnd.size;
				scoreScale.x *= score.transform.localScale.x;
				scoreScale.y *= score.transform.localScale.y;
                // Tooltip width is the scaled widths of both labels plus 50 pixels. For example, a
                // number 80 wide and a score label 60 wide give 190.
                imageButton.width = (int)numberScale.x + (int)scoreScale.x + 50;

            }
		}

		setRankItem(transform.Find("OBJ_MyRank/MyRank/User_list00"), res.challenge.myRank);


		GameObject userListPf = Resources.Load("Prefabs/Challenge/User_list00") as GameObject;
		// A null ranking list is caught by the loop condition, so no rows are created.
		for (int i = 0; res.challenge.ranking != null && i < res.challenge.ranking.Count; i++)
		{
			GameObject newObj = Singleton<ResourceManager>.instance.Instantiate(userListPf, scrollParent, false);
			newObj.GetComponent<UIDragCamera>().draggableCamera = dragCam;
			setRankItem(newObj.transform, res.challenge.ranking[i]);

            GOHelper.setLayerRecursive(newObj, LayerMask.NameToLayer("ForClipping"));
        }
		// The grid is laid out once, after all rows are added.
		scrollParent.GetComponent<UIGrid>().Reposition();

		// The loop above adds no rows for a null or empty ranking list, and this check then
		// shows the no-ranker marker.
		if (res.challenge.ranking == null || res.challenge.ranking.Count == 0)
		{
			transform.Find("OBJ_MyRank/Bg/NoRanker").gameObject.SetActive(true);
		}
		else
		{
			transform.Find("OBJ_MyRank/Bg/NoRanker").gameObject.SetActive(false);
		}

		StartCoroutine(timeCheck(res.rmnTime));
        Singleton<SceneManager>.instance.closeLoadingPopup();
    }

	public static void setBadge(Transform badge, int rank)
	{
		// Rank 0 hides every badge part. Ranks 1 to 3 use a sprite named with the rank, for
		// example rank 2 gives "Chall_userlist_icon_top2". Higher ranks show the number label.
		if (rank == 0)
		{
			badge.Find("Particle_star").gameObject.SetActive(false);
			badge.Find("Top_Icon123").gameObject.SetActive(false);
			badge.Find("Num_Label").gameObject.SetActive(false);
		}
		else if (rank <= 3)
		{
			badge.Find("Particle_star").gameObject.SetActive(true);
			badge.Find("Num_Label").gameObject.SetActive(false);
			UISprite badgeSprite = badge.Find("Top_Icon123").GetComponent<UISprite>();
			badgeSprite.gameObject.SetActive(true);
			badgeSprite.spriteName = string.Format("Chall_userlist_icon_top{0}", rank);
		}
		else
		{
			badge.Find("Particle_star").gameObject.SetActive(false);
			badge.Find("Top_Icon123").gameObject.SetActive(false);
			BTLabel nameBadge = badge.Find("Num_Label").GetComponent<BTLabel>();
			nameBadge.gameObject.SetActive(true);
			nameBadge.text = rank.ToString();
		}
	}

	public static void setRankItem(Transform trans, StageRankData data)
	{
		trans.gameObject.SetActive(true);

		setBadge(trans.Find("Rank_bg"), data.rank);
		GOHelper.SetCharacterIcon(trans.Find("User_character").GetComponent<UISprite>(), data.charCode);
		BTLabel ID = trans.Find("ID_Label").GetComponent<BTLabel>();
		ID.text = data.userName;

		// A score of zero or below shows the NotYet marker instead of the score.
		if (data.score > 0)
		{
			trans.Find("NotYet").gameObject.SetActive(false);
			trans.Find("Score").gameObject.SetActive(true);

			BTLabel score = trans.Find("Score/Num_Label").GetComponent<BTLabel>();
			score.text = StringHelper.toMonetaryString(data.score);

		}
		else
		{
			trans.Find("NotYet").gameObject.SetActive(true);
			trans.Find("Score").gameObject.SetActive(false);
			
		}
	}

	public IEnumerator timeCheck(long remainTime)
	{
        // Remaining time is recomputed from the elapsed time since start on each pass, so long
        // waits do not add drift.
        float startTime = Time.time;

        while (true)
        {
            float deltaTime = (Time.time - startTime);
            long currentRemainTime = remainTime - (long)deltaTime;
            MathHelper.CustomTime ct = MathHelper.convertToCustomTime(currentRemainTime);
            remainTimeLabel.text = StringHelper.convertTimeToStrDHMS(ct);

            float waitTime = 1f;
            // With days left the label refreshes every hour plus 10 seconds, with hours left every
            // minute plus 3 seconds, and otherwise every second.
            if (ct.day != 0)
            {
                waitTime = MathHelper.hourInSec + 10;
            }
            else if (ct.hour != 0)
            {
                waitTime = MathHelper.minInSec + 3;
            }
            else
            {
                waitTime = 1f;
            }
            yield return new WaitForSeconds(waitTime);
            // The check comes after the wait, so the loop ends only after a label at or below zero
            // has been drawn and one more wait has passed.
            if (currentRemainTime <= 0)
            {
                break;
            }
            
        }
        
    }

	public void onCloseBtn()
	{
		// All three stored challenge values are cleared, so entering this scene again needs a new
		// response.
		GlobalDataManager.challengeResponse = null;
        GlobalDataManager.prevResponse = null;
		GlobalDataManager.challengePopup = null;
		Singleton<SceneManager>.instance.ChangeScene("Episode");
	}

	public void onRewardBtn()
	{
		rewardPopup.SetActive(true);
	}

	public void onRewardClose()
	{
		rewardPopup.SetActive(false);
	}
    public void onStageClick(int index)
    {
        // The index comes from the clicked button's name, parsed in the handler set up in Awake.
        ChallengeStageInfo stage = res.challenge.stages[index];
        PopupGameStart.sendChallengePopup(stage);
    }
}
