/*
 * Shows the reward for clearing an event stage. SetReward hides all three reward panels, then
 * shows the one for the reward type and fills in its icon, name and count. Clicked_Okay runs the
 * stored callback, then closes the popup.
 */
using UnityEngine;
using System;

public class PopupEventStageClear : MonoBehaviour 
{
	public	BTLabel		txt_Comment;			// n단계 클리어 했습니다.
	
	public	GameObject	obj_RewardCharacter;	//for character reward
	public	GameObject	obj_RewardItem;			//for item reward
	public	GameObject	obj_RewardResource;		//for heart, coin, ruby reward

	public	UISprite	img_ItemIcon;
	public	BTLabel		txt_ItemName;
	public	BTLabel		txt_ItemCount;
	
	public	UISprite	img_ResourceIcon;
	public	BTLabel		txt_ResourceName;
	public	BTLabel		txt_ResourceCount;
	
	public	UISprite	img_CharacterIcon;
	public	BTLabel		txt_CharacterName;
	public	BTLabel		txt_CharacterCount;

	private Action onOkayAction;

	public void SetReward(EventStageClearData _data, Action _onOkayAction)
	{
		onOkayAction = _onOkayAction;

		obj_RewardCharacter.SetActive(false);
		obj_RewardItem.SetActive(false);
		obj_RewardResource.SetActive(false);

		// Fills the clear message with the stage number.
		txt_Comment.Format("EVENT_SC_ALERT01",_data.stage);

		// CHAR uses the character panel with tier stars; HEART, COIN and RUBY use the resource
		// panel; ITEM and BOOST use the item panel. Any other type leaves all three hidden.
		if(_data.rewardType == "CHAR")
		{
			obj_RewardCharacter.SetActive(true);

			CharInfoData charData = MasterData.instance.GetCharInfoData(_data.rewardCode);
			// If the character is missing from master data, its panel stays visible with whatever
			// it showed before.
			if(charData == null)
			{
				Debug.LogError("Character not exist");
				return;
			}

			GOHelper.SetCharacterIcon(img_CharacterIcon, charData.tier, charData.charcode);
			setCharStarCount(charData.tier);
			txt_CharacterName.text = charData.charcode;
			txt_CharacterCount.text = string.Format("X {0}",StringHelper.toMonetaryString(_data.rewardCount));
		}
		else if(_data.rewardType == "HEART" ||
		        _data.rewardType == "COIN" ||
		        _data.rewardType == "RUBY")
		{
			obj_RewardResource.SetActive(true);

			GOHelper.SetIcon(img_ResourceIcon, _data.rewardType);
			txt_ResourceName.text = GOHelper.GetStringKey(_data.rewardType);
			txt_ResourceCount.text = string.Format("X {0}",StringHelper.toMonetaryString(_data.rewardCount));
		}
		else if(_data.rewardType == "ITEM" ||
		        _data.rewardType == "BOOST")
		{
			obj_RewardItem.SetActive(true);
			
			PopupReward.setItemSprite(img_ItemIcon, _data.rewardCode);
			// Sets the name to the reward code plus _NM, the same key pattern PopupBuyItem uses
			// for names.
			txt_ItemName.text = string.Format("{0}_NM", _data.rewardCode);
			txt_ItemCount.text = string.Format("X {0}",StringHelper.toMonetaryString(_data.rewardCount));
		}
	}

	/// <summary>
	/// Shows Star0 through Star(tier-1) under OBJ_Stars and hides the rest: tier 3 shows Star0,
	/// Star1 and Star2. Five children named Star0 to Star4 must exist.
	/// </summary>
	private void setCharStarCount(int tier)
	{
		Transform tr = obj_RewardCharacter.transform.Find("OBJ_Stars");
		
		for(int i=0; i<5; i++)
		{
			Transform child = tr.Find(string.Format("Star{0}",i));
			
			if(i+1 <= tier)
				child.gameObject.SetActive(true);
			else
				child.gameObject.SetActive(false);
		}
	}

	public void Clicked_Okay()
	{
		if(onOkayAction != null)
			onOkayAction();
		Singleton<PopupManager>.instance.Close(gameObject);
	}
}
