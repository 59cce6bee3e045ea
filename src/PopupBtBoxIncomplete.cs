/*
 * Shows an unfinished mystery box. setPopup fills the title with the grade (shown one-based), the
 * current key count against the required count, and the remaining time. It then shows only the box
 * model for that grade and restarts its opening animation. The sound started in setPopup is
 * stopped in onPopupClose, so every setup should end with a close.
 */
using UnityEngine;

public class PopupBtBoxIncomplete : MonoBehaviour
{
	public BTLabel 		title;
	public BTLabel 		titleShadow;
	public BTLabel 		current;
	public BTLabel 		max;
	public Transform 	character;
	public BTLabel 		characterName;
	public BTLabel 		remainTime;


	public void onOnKay() {
		Singleton<PopupManager>.instance.Close(gameObject, 0.3f);
	}

	private void playBox ()
	{
		Singleton<SoundManager>.instance.PlaySound("box_nomal");
	}

	public void setPopup(MysteryBoxEvent currentBoxState)
	{
		playBox();

		title.Format("TITLE_MYSTERY_BOX",currentBoxState.boxGrade+1);
		titleShadow.Format("TITLE_MYSTERY_BOX",currentBoxState.boxGrade+1);
		current.text = currentBoxState.key.ToString();
		max.text 	 = string.Format("/ {0}", PanelUIRight.getRequireCount(currentBoxState));
		
		Transform box = transform.Find("Today_popup_box_pivot/Today_popup_box/Today_box");
		// Hides every box variant first, so only the one for the current grade stays visible.
		foreach(Transform child in box) 
			child.gameObject.SetActive(false);

		// Grade is zero-based and child names are one-based: grade 0 selects Today_box01, and
		// grade 2 selects Today_box03.
		Transform especialBox = box.Find(string.Format( "Today_box0{0}", currentBoxState.boxGrade + 1));
		especialBox.gameObject.SetActive(true);
		// Puts the box particles at sorting order 2004 so they draw over the popup.
		GOHelper.setParticleSortOrderRecursive(especialBox, 2004);
		Animator boxAnim = especialBox.GetComponent<Animator>();
		boxAnim.Play("Today_popup_on", 0, 0);

		remainTime.text = StringHelper.convertTimeToStrDHMS(MathHelper.convertToCustomTime( currentBoxState.rmnTime));
	}


	public void onPopupClose() {
		Singleton<SoundManager>.instance.StopSound("box_nomal");
	}

	/// <summary>
	/// Maps a two-letter character code to its string-table key; any other code, including null,
	/// gives null.
	/// </summary>
	public static string getCharacterStrKey(string code) {
		switch (code) {
		case "RJ":
			return "COM_RJ";
		case "TT":
			return "COM_TATA";
		case "CH":
			return "COM_CHIMMY";
		case "CK":
			return "COM_COOKY";
		case "KY":
			return "COM_KOYA";
		case "SK":
			return "COM_SHOOKY";
		case "MA":
			return "COM_MANG";
		default:
			return null;
		}
	}


}
