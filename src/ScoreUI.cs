/*
 * Shows the in-game score, the goal and a fill bar with star markers. Awake sets default text and,
 * for each star sprite, stores its first child as the lit mark and its second as the bonus mark,
 * so both lists line up by index with list_Star. SetScore updates the text and, outside TIMELIMIT
 * stages, starts a half-second coroutine that moves the bar; when it ends, CheckFillStar lights
 * each star the bar has reached. SetStarScore places the first two stars along the bar in
 * proportion to their thresholds, and those positions are what CheckFillStar compares the fill
 * against.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ScoreUI : MonoBehaviour
{
	public GameObject obj_Challenge;
	public GameObject obj_Bar;

	public BTLabel txt_Goal;
	public UISprite img_BarBG;
	public UISprite img_Bar;
	public GameObject particle_lastBonusScore;
	public BTLabel txt_Score;
	public GameObject chaBonusFx;
	public GameObject chaBonusScore;
	public List<UISprite>	list_Star;

	List<GameObject> list_StarOn;
	List<GameObject> list_ChaBonusStarOn;

	/// <summary>
	/// Handle of the running bar tween. SetScore stops it before starting another so two tweens
	/// never write fillAmount together, and the coroutine clears it when it finishes.
	/// </summary>
	Coroutine barUI = null;

	private uint star3Score;
	private uint star2Score;
	private uint star1Score;

	#region Init
	private void Awake()
	{
		setupUIElements();
	}

	private void setupUIElements()
	{
		SetScore(0, 99999);
		SetGoal(10000);

		list_StarOn = new List<GameObject>();
		list_ChaBonusStarOn = new List<GameObject>();
		for (int i = 0; i < list_Star.Count; i++)
		{
			// Each star sprite needs at least two children: child 0 is the lit mark and child 1
			// the character-bonus mark.
			list_StarOn.Add(list_Star[i].transform.GetChild(0).gameObject);
			list_ChaBonusStarOn.Add(list_Star[i].transform.GetChild(1).gameObject);
		}
	}
    #endregion

    #region CommonMethods
    /// <summary>
    /// Enabling restarts the score tween from its beginning; disabling stops it where it is.
    /// </summary>
    public void TweenScaleScoreText(bool b_Enable)
	{
		TweenScale ts = txt_Score.GetComponent<TweenScale>();
		if (b_Enable)
		{
			ts.enabled = true;
			ts.ResetToBeginning();
		}
		else
		{
			ts.enabled = false;
		}
	}

	/// <summary>
	/// "normal" and "finale" set identical layouts; any other unlisted style leaves the UI
	/// unchanged.
	/// </summary>
	public void SetStyleScoreUI(string _style)
	{
		switch (_style)
		{
			case "normal":
				obj_Challenge.SetActive(false);
				obj_Bar.SetActive(true);
				txt_Score.transform.localPosition = new Vector3(84, 6, 0);
				img_BarBG.spriteName = "bonus_bar_bg";
				img_BarBG.type = UIBasicSprite.Type.Simple;
				img_BarBG.MakePixelPerfect();
				img_BarBG.transform.localPosition = new Vector3(-7, -20, 0);
				break;
			case "finale":
				obj_Challenge.SetActive(false);
				obj_Bar.SetActive(true);
				txt_Score.transform.localPosition = new Vector3(84, 6, 0);
				img_BarBG.spriteName = "bonus_bar_bg";
				img_BarBG.type = UIBasicSprite.Type.Simple;
				img_BarBG.MakePixelPerfect();
				img_BarBG.transform.localPosition = new Vector3(-7, -20, 0);
				break;
			case "TIMELIMIT":
				obj_Challenge.SetActive(true);
				obj_Bar.SetActive(false);
				txt_Score.transform.localPosition = new Vector3(108, 28, 0);
				break;
		}
	}

	public void SetGoal(int _goal)
	{
		// In TIMELIMIT stages a zero goal shows "-" instead of 0; other stage types always show
		// the formatted number.
		if (Singleton<UIManager>.instance.stageType == "TIMELIMIT")
		{
			if (_goal == 0)
				txt_Goal.text = "-";			//클로버 모드 미니 게임
			else
				txt_Goal.text = StringHelper.toMonetaryString(_goal);
		}
		else
		{
			txt_Goal.text = StringHelper.toMonetaryString(_goal);
		}
    }

	public void SetScore(int _Score, uint _Star3Point)
	{
		txt_Score.text = StringHelper.toMonetaryString(_Score);
		if (Singleton<UIManager>.instance.stageType != "TIMELIMIT")
		{
			// A full bar is 1.188 times the three-star score, so the third star is reached before
			// the end. Example: star3 10000 gives a limit of 11880, and a score of 5940 gives a
			// ratio of 0.5; the ratio is capped at 1.
			float limitScore = _Star3Point * 1.188f;
			float destRatio = ((float)_Score / limitScore);
			destRatio = Mathf.Min(1.0f, destRatio);
			if (barUI != null)
				StopCoroutine(barUI);
			// Starts from the current fillAmount, so a new score carries on from wherever the bar
			// is now.
			barUI = StartCoroutine(barAnimation(img_Bar.fillAmount, destRatio));
		}
	}

	IEnumerator barAnimation(float srcRatio , float destRatio)
	{
		float animTime = 0.5f;
		float deltaTime = 0.0f;

		// Linear interpolation over 0.5 s; clamping ratio to 1 makes the last frame land exactly
		// on destRatio, and a negative delta moves the bar down.
		float deltaRatio = destRatio - srcRatio;
		while (true)
		{
			deltaTime = deltaTime + Time.deltaTime;

			float ratio = deltaTime / animTime;
			ratio = Mathf.Min(1.0f, ratio);
			img_Bar.fillAmount =  (srcRatio + (deltaRatio * ratio));

			if (ratio >= 1.0f)
				break;
			yield return null;
		}
		barUI = null;
		CheckFillStar(img_Bar.fillAmount);
	}

	private void CheckFillStar(float _fillAmount)
	{
		float barLength = img_Bar.width;
		for (int i = 0; i < list_Star.Count; i++)
		{
			// A star lights once the fill reaches its x position divided by the bar width, e.g.
			// width 400 and x 244 light at 0.61. Stars are only switched on here, never off.
			if (_fillAmount >= list_Star[i].transform.localPosition.x / img_Bar.width)
			{
				if (!list_StarOn[i].activeSelf)
					list_StarOn[i].SetActive(true);
			}
		}
	}

	/// <summary>
	/// Only stars that are already lit are touched, and a bonus mark that is already active is
	/// never changed, so passing false cannot hide a mark.
	/// </summary>
	public void CheckFillCharBonusScoreStar(bool b_Show)
	{
		for (int i = 0; i < list_Star.Count; i++)
		{
			if (list_StarOn[i].activeSelf)
			{
				if (!list_ChaBonusStarOn[i].activeSelf)
					list_ChaBonusStarOn[i].SetActive(b_Show);
			}
		}
	}
	#endregion

	#region Star
	public void SetStarScore(uint _Star3point)
	{
		for (int i = 0; i < list_Star.Count; i++)
		{
			// Every star is greyed before the thresholds are recomputed.
			StarOff(list_Star[i]);
		}

		star3Score = _Star3point;
		star2Score = GetStar2(_Star3point);
		star1Score = GetStar1(_Star3point);
		SetStarPosition(star1Score, star2Score, star3Score);
	}

	private void SetStarPosition(uint _Star1Score, uint _Star2Score, uint _Star3Score)	//localPosition.x 비율만 구해서 한다. 
	{
		// Star 3 keeps its placed x, and the other two sit at the same fraction of it as their
		// score is of star3. Example: an x of 300, star3 10000 and star2 6000 put star 2 at x 180.
		// Both are also moved to y -11.
		float maxPos = list_Star[2].transform.localPosition.x;
		float pos = maxPos * _Star2Score / _Star3Score;
		list_Star[1].transform.localPosition = new Vector3(pos, -11, 0);
		pos = maxPos * _Star1Score / _Star3Score;
		list_Star[0].transform.localPosition = new Vector3(pos, -11, 0);
	}

	private void StarOn(UISprite _img)
	{
		_img.spriteName = "bonus_star";
	}

	private void StarOff(UISprite _img)
	{

		_img.spriteName = "bonus_star_gray";
	}

	//star3 * 0.19
	public uint GetStar1(uint star3)
	{
		// The product is computed in float and the cast to uint drops the fraction.
		return (uint)(star3 * 0.19f);
	}
	//star3 * 0.61
	public uint GetStar2(uint star3)
	{
		return (uint)(star3 * 0.61f);
	}

	public Vector3 getScoreUIPosition()
	{
		return txt_Score.transform.position;
	}
	#endregion
}
