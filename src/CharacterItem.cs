/*
 * Draws one character slot in a list. Set_CharacterInfo fills the name, icon and tier from master
 * data. It then styles the slot as owned, with a tier-coloured frame and at most one badge, or as
 * not owned, greyed with a lock, depending on whether owned data is passed. A click clears a NEW
 * badge and the owned record's newFlag, then calls the callback stored by Set_CallBack with this
 * object.
 */
using System;
using UnityEngine;

public class CharacterItem : MonoBehaviour
{
    public UISprite img_Bg;
    public UISprite img_CHA;
    public BTLabel txt_Name;
    public GameObject obj_Frame;
    public UISprite img_Frame;
    public BTLabel txt_Tier;
    public UISprite img_TierLock;
    public BadgeEvent obj_BadgeEvent;

    public int index;

    private Action<GameObject> selectCallBack;

    
    public void Set_CallBack(Action<GameObject> _selectCallBack)
    {
        selectCallBack = _selectCallBack;
    }

    public void Set_CharacterInfo(int _index, CharInfoData _data, CharacterData _ownData = null)
    {
        index = _index;
        // The name suffix is one-based: index 4 gives suffix "5".
        name = Singleton<UIManager>.instance.StringAdder("CHA_Item_", (index + 1).ToString());

        txt_Name.text = MasterData.instance.getString(_data.getMainCharName());
        GOHelper.SetCharacterIcon(img_CHA, _data.tier, _data.charcode);
        txt_Tier.text = _data.tier.ToString();

        if (_ownData != null)
        {
            img_Bg.spriteName = "btn_character_box";
            txt_Name.color = new Color(0.9961f, 0.7020f, 0.0157f, 1.0000f);
            img_CHA.color = new Color(1.0000f, 1.0000f, 1.0000f, 1.0000f);
            txt_Tier.color = new Color(0.4706f, 0.0196f, 0.0196f, 1.0000f);
            
            img_TierLock.gameObject.SetActive(false);
            obj_Frame.SetActive(true);

            // Tiers 1 to 5 each get a frame colour; any other tier hides the frame.
            switch (_data.tier)
            {
                case 1: img_Frame.color = new Color(0.0000f, 0.8941f, 1.0000f, 1.0000f); break;
                case 2: img_Frame.color = new Color(0.3333f, 0.8863f, 0.0000f, 1.0000f); break;
                case 3: img_Frame.color = new Color(1.0000f, 0.4706f, 0.0000f, 1.0000f); break;
                case 4: img_Frame.color = new Color(0.5647f, 0.0000f, 1.0000f, 1.0000f); break;
                case 5: img_Frame.color = new Color(1.0000f, 0.8000f, 0.0000f, 1.0000f); break;
                default: obj_Frame.SetActive(false); break;
            }

            bool isUseCha = GlobalDataManager.UserData.userCharCode == _ownData.charCode ? true : false;
            int maxLv = MasterData.instance.getMaxLv(_ownData.tierNo, _ownData.breakCount);
            int nowLv = MasterData.instance.getLevel(_ownData.exp, _ownData.tierNo);

            // Only one badge is shown, by priority: NEW, then INUSE, then MAX. INUSE also moves
            // the badge 8 units left.
            obj_BadgeEvent.Set_Depth(10);
            obj_BadgeEvent.Set_Position(new Vector3(35, 73, 0));
            if (_ownData.newFlag == 1)
            {
                obj_BadgeEvent.Set_Badge(GoodsBadgeType.NEW, false);
            }
            else if (isUseCha)
            {
                obj_BadgeEvent.Set_Badge(GoodsBadgeType.INUSE, false);
                obj_BadgeEvent.Set_Position(new Vector3(27, 73, 0));
            }
            else if (nowLv > maxLv)
            {
                obj_BadgeEvent.Set_Badge(GoodsBadgeType.MAX, false);
            }
            else
                obj_BadgeEvent.Set_Badge(GoodsBadgeType.NONE);
        }
        else
        {
            img_Bg.spriteName = "btn_character_box_disable";
            txt_Name.color = new Color(0.6980f, 0.6980f, 0.6980f, 1.0000f);
            img_CHA.color = new Color(0.4000f, 0.4000f, 0.4000f, 1.0000f);
            txt_Tier.color = new Color(0.6784f, 0.6824f, 0.6824f, 1.0000f);
            
            img_TierLock.gameObject.SetActive(true);
            obj_Frame.SetActive(false);
            obj_BadgeEvent.Set_Badge(GoodsBadgeType.NONE);
        }

        // The slot is activated only after it is fully styled.
        gameObject.SetActive(true);
    }

    public void Clicked_CHAItem()
    {
        if (obj_BadgeEvent.type == GoodsBadgeType.NEW)
        {
            obj_BadgeEvent.Set_Badge(GoodsBadgeType.NONE);

            // Looks the character up by this item's index in list_TargetBuddy, so the index must
            // point at the entry this slot was drawn from.
            CharInfoData charInfo = CharacterSceneManager.characterList.list_TargetBuddy[index];
            CharacterData ownData = CharacterSceneManager.characterList.list_Buddy.ContainsKey(charInfo.charcode) ?
                CharacterSceneManager.characterList.list_Buddy[charInfo.charcode] : null;
            if (ownData != null)
                ownData.newFlag = 0;
        }

        // The callback fires on every click, whether or not a badge was cleared.
        if (selectCallBack != null)
            selectCallBack(gameObject);
    }


}
