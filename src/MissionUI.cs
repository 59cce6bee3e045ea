/*
 * Shows the in-game mission counter. setMissionCount restarts a counting animation whenever the
 * value changes and refreshes the goal total, while the static helpers map goal types to sprite
 * names and text keys. prevCount and countOriginScale are shared by setMissionCount and the
 * coroutine. When an animation is interrupted, the next one starts from the last finished value
 * and the label's scale is restored first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MissionUI : MonoBehaviour
{
	public GameObject img_Board;
	public GameObject img_BG_Normal;
	public GameObject img_BG_Finale;
	public UISprite img_GoalIcon;
	
	public BTLabel txt_Current;
	public BTLabel txt_Goal;

	public UISprite IMG_Board_Finale;

	public GameObject missionGetParticle;
	public GameObject parentCurrent;
	public GameObject neon_02;

	int prevCount = 0;
	Coroutine countRoutine;
	float countOriginScale;

	void Awake()
	{
		txt_Current.text = "0";
	}

	/// <summary>
	/// Unknown style strings change nothing, and TIMELIMIT hides the whole counter.
	/// </summary>
	public void SetStyleMissionUI(string _style)
	{
		switch(_style)
		{
			case "normal":
				transform.gameObject.SetActive(true);
				img_BG_Normal.SetActive(true);
				img_BG_Finale.SetActive(false);
				break;

			case "finale":
				transform.gameObject.SetActive(true);
				img_BG_Normal.SetActive(false);
				img_BG_Finale.SetActive(true);
				break;

			case "TIMELIMIT":
				transform.gameObject.SetActive(false);
				break;
		}
	}

	private void setGoal(int goal)
	{
		txt_Goal.text = string.Format("/ {0}", goal);
	}

	public void setMissionCount(int _target, int _goal)
	{
		// If a new count arrives mid-animation, prevCount is still the older value, so the new
		// animation starts from there; the running animation is stopped and its scale restored first.
		if(prevCount != _target)
		{
			missionGetParticle.SetActive(false);
			missionGetParticle.SetActive(true);
			if (countRoutine != null)
			{
				StopCoroutine(countRoutine);
				parentCurrent.transform.localScale = new Vector3(countOriginScale, countOriginScale, 1);
			}
			countRoutine = StartCoroutine(AnimationMissionCount(prevCount, _target, 0.4f));
		}
		setGoal(_goal);
	}

	public void setGoalType(EN_CND goal)
	{
		img_GoalIcon.spriteName = getGoalSpriteName(goal);
	}

	public static string getGoalSpriteName(EN_CND goal)
	{
		if (goal == EN_CND.MINERAL)
			return "note";
		if (goal == EN_CND.NORMAL)
			return "normal";
		if (goal == EN_CND.TITANIUM)
			return "iron";
		if (goal == EN_CND.LIGHT)
			return "mission_light"; 
		if (goal == EN_CND.NEUTRON)
			return "rollipop";
		// Goals without a sprite mapping, such as DOLS, get an empty name.
		return string.Empty;
	}

	public static string getGaolStringKey(EN_CND goal)
	{
		switch (goal)
		{
			case EN_CND.NEUTRON:
				return "POP_INGAMEGOAL06_STR_01";
			case EN_CND.DOLS:
				return "POP_INGAMEGOAL04_STR_01";
			case EN_CND.MINERAL:
				return "POP_INGAMEGOAL05_STR_01";
			case EN_CND.LIGHT:
				return "POP_INGAMEGOAL03_STR_01";
			case EN_CND.TITANIUM:
				return "POP_INGAMEGOAL07_STR_01";
		}
		return null;
	}

	public IEnumerator AnimationMissionCount(int _count, int _target, float _duration)
	{
		float originScale = parentCurrent.transform.localScale.x;
		countOriginScale = originScale;
		float largeScale = originScale * 1.3f;
		parentCurrent.transform.localScale = new Vector3(largeScale, largeScale, 1);
		// A step of exactly one swaps the number halfway through, after 0.2 seconds of a
		// 0.4-second run. Larger jumps count every frame with a truncated lerp, so going from 2 to
		// 10 shows 6 at the midpoint.
		if(_count + 1 == _target)
		{
			yield return new WaitForSeconds(_duration / 2f);
			txt_Current.text = _target.ToString();
			yield return new WaitForSeconds(_duration / 2f);
		}
		else
		{
			var timer = 0.0f;
			while (timer < _duration)
			{
				float progress = timer / _duration;
				txt_Current.text = ((int)Mathf.Lerp(_count, _target, progress)).ToString();
				yield return null;
				timer += Time.deltaTime;
			}
		}
		// prevCount updates only here, after the animation finishes, so an interrupted animation
		// never records its target.
		txt_Current.text = _target.ToString();
		parentCurrent.transform.localScale = new Vector3(originScale, originScale, 1);
		prevCount = _target;
		countRoutine = null;
	}
}
