/*
 * Shows the pre-game mission popup. setupPopup takes the icon from MissionUI, the description from
 * the goal's text key and the required count from the game statistics.
 */
using UnityEngine;

public class MissionPopup : MonoBehaviour
{

	public BTLabel desc;
	public BTLabel count;
	public UISprite icon;

	public GameObject panel;
	
	public void show (bool show = true)
	{
		gameObject.SetActive(show);
	}
	public void setupPopup(EN_CND goal)
	{
		string spriteName = MissionUI.getGoalSpriteName(goal);
		icon.spriteName = spriteName;

		string goalStringKey = getGaolStringKey(goal);

		desc.Format(goalStringKey, GameManager.instance.statistics.MissionGoalCount);
		count.text = string.Format("X {0}", GameManager.instance.statistics.MissionGoalCount);
	}
	public static string getGaolStringKey(EN_CND goal)
	{
		switch (goal)
		{
			case EN_CND.NEUTRON:
				return "POP_INTOGAME_STR_06";
			case EN_CND.DOLS:
				return "POP_INTOGAME_STR_04";
			case EN_CND.MINERAL:
				return "POP_INTOGAME_STR_05";
			case EN_CND.LIGHT:
				return "POP_INTOGAME_STR_03";
			case EN_CND.TITANIUM:
				return "POP_INTOGAME_STR_07";
		}
		// Goals not listed, such as NORMAL, get null.
		return null;
	}
	
}
