/*
 * Shows a reward box opening with one reward. setReward plays the open sound, shows only the box
 * child for the grade and restarts its animation, then turns on one of three panels by reward
 * type: character, resource, or item and boost. The stored action runs from onPopupClose, which
 * then stops the sound; onOkay only closes. setItemSprite maps a reward code to an atlas and
 * sprite name, loading the atlas only when the icon's current atlas has another name.
 */
using UnityEngine;

public class PopupReward : MonoBehaviour
{
	public GameObject rewardResource;
	public GameObject rewardItemType;
	public GameObject rewardCharacter;
	
	public UISprite rewardIcon;
	public BTLabel rewardName;
	public BTLabel rewardCount;
	
	public UISprite itemIcon;
	public BTLabel itemName;
	public BTLabel itemCount;
	
	public UISprite characterSprite;
	public BTLabel charName;
	public BTLabel charCount;
	public BTLabel starCount;
	
	public System.Action onOkayAction;
	
	public void playBox()
	{
		Singleton<SoundManager>.instance.PlaySound("box_open");
	}
	
	public void onPopupClose()
	{
        // The stored action runs before the box sound is stopped.
        if (onOkayAction != null)
        {
            onOkayAction();
		}
		Singleton<SoundManager>.instance.StopSound("box_open");
	}
	
	public void setReward(int boxGrade, BTBoxReward reward, System.Action _onOkayAction)
	{
		playBox ();
		
		onOkayAction = _onOkayAction;
		
		rewardResource.SetActive (false);
		rewardItemType.SetActive (false);
		rewardCharacter.SetActive (false);
		
		// Every box child is hidden first so only the chosen grade shows.
		Transform boxPivot = this.transform.Find("Today_popup_box_pivot/Today_popup_box/Today_box");
		foreach (Transform transform in boxPivot) {
			transform.gameObject.SetActive(false);
		}
		
		// Grades are zero-based: 0 selects Today_box01 and 2 selects Today_box03.
		Transform activeBox = boxPivot.Find(string.Format("Today_box0{0}", boxGrade+1));
		activeBox.gameObject.SetActive(true);
		Animator ctrlr = activeBox.GetComponent<Animator>();
		// Playing from time 0 on layer 0 restarts the animation each time a reward is set.
		ctrlr.Play("Today_popup_on 0",0,0f);
		
		if (reward.resultType == "CHAR") {
			rewardCharacter.SetActive(true);
			
			CharInfoData cid = MasterData.instance.GetCharInfoData(reward.resultCode);
			// A missing character logs and returns with the character panel shown but unfilled;
			// the action has already been stored.
			if (cid == null) {
				Debug.LogError("Character not exist");
				return;
			}
			GOHelper.SetCharacterIcon (characterSprite, cid.tier, cid.charcode);
			setCharStarCount(cid.tier);
			charName.text = cid.charcode;
			charCount.text = string.Format("X {0}",StringHelper.toMonetaryString(reward.resultCount));
		} else if (reward.resultType == "HEART" || reward.resultType == "COIN" ||
			reward.resultType == "RUBY") {
			rewardResource.gameObject.SetActive(true);
			
			GOHelper.SetIcon(rewardIcon, reward.resultType, false);
			rewardName.text = GOHelper.GetStringKey(reward.resultType);
			rewardCount.text = string.Format("X {0}",StringHelper.toMonetaryString(reward.resultCount));
		} else if (reward.resultType == "ITEM" || reward.resultType == "BOOST") {
			rewardItemType.gameObject.SetActive(true);
			
			GOHelper.SetIcon(itemIcon, reward.resultCode, true);
			// The name is a lookup key built from the code plus _NM.
			itemName.text = string.Format("{0}_NM", reward.resultCode);
			itemCount.text = string.Format("X {0}",StringHelper.toMonetaryString(reward.resultCount));
		} else if (reward.resultType == "TICKET") {
			
		}
	}
	
	void setCharStarCount(int tier)
	{
		starCount.text = tier.ToString();
	}
	
    public static void setItemSprite(UISprite icon, string rewardCode)
    {
        // Codes matching no branch leave both names null.
        string atlasName = null;
        string spriteName = null;
        if (rewardCode == "BS_ADDTURN")
        {
            spriteName = "bs_icon_turn";
            atlasName = "PopupGameStart";
        }
        else if (rewardCode == "BS_CTBOMB")
        {
            spriteName = "bs_icon_ctbomb";
            atlasName = "PopupGameStart";
        }
        else if (rewardCode == "BS_DBLBLOCK")
        {
            spriteName = "bs_icon_dblblock";
            atlasName = "PopupGameStart";
        }
        else if (rewardCode == "BS_KINGHAM")
        {
            spriteName = "vs_icon_kingham";
            atlasName = "PopupGameStart";
        }
        else if (rewardCode == "BS_SWAP")
        {
            spriteName = "bs_icon_swap";
            atlasName = "PopupGameStart";
        }
        else if (rewardCode == "IT_CTPWR")
        {
            atlasName = "ingame_1023";
            spriteName = "item_icon_thunder";
        }
        else if (rewardCode == "IT_MINIHAM")
        {
            atlasName = "ingame_1023";
            spriteName = "item_icon_hammer";
        }
        else if (rewardCode == "IT_SGLBLOCK")
        {
            atlasName = "ingame_1023";
            spriteName = "item_icon_single";
        }
        else if (rewardCode == "IT_POCKET")
        {
            atlasName = "ingame_1023";
            spriteName = "item_icon_pocket";
        }
        else if (rewardCode == "IT_CHANGER")
        {
            atlasName = "ingame_1023";
            spriteName = "item_icon_change";
        }
        else if (rewardCode == "IT_CLBOMB")
        {
            atlasName = "ingame_1023";
            spriteName = "item_icon_colorbomb";
        }
        else if (rewardCode == "TICKET_RG")
        {
            atlasName = "ingame_1023";
            // This code keeps the item atlas but shows no sprite.
            spriteName = string.Empty;
        }
        // The atlas is loaded from Resources only when its name differs, so repeated calls with
        // one atlas skip the load.
        if (!icon.atlas.name.Equals(atlasName))
        {
            string path = string.Format("Atlas/{0}", atlasName);
            icon.atlas = Resources.Load<UIAtlas>(path);
        }
        icon.spriteName = spriteName;
    }
	
	public void onOkay()
	{
		Singleton<PopupManager>.instance.Close(gameObject, 0f, null, false);
	}
	
	public void playboxon( )
	{
		Animator ctrlr = this.transform.Find("Today_popup_box_pivot/Today_popup_box").GetComponent<Animator>();
	}
}
