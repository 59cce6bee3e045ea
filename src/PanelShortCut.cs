/*
 * Drives a slide-in episode shortcut list. A tap either fetches the episode map from the server
 * and slides the list open, or slides it closed. FinishedCallBack settles the state once a slide
 * ends. b_Moving blocks taps during a slide, and b_Open tells FinishedCallBack which slide just
 * ended. While open, the panel sits on the popup layer at depth 6000 and the escape key closes it;
 * the end of a close returns it to the UI layer and empties the shared episode list.
 */
using UnityEngine;
using System;

public class PanelShortCut : MonoBehaviour
{

    public TweenPosition obj_Tp;
    public TweenAlpha obj_Ta;
    public BoxCollider bc_ShortCutBtn;
    public UITableView tb_ShortCut;
    #region Fields
    bool b_Open;
    bool b_Moving;
    #endregion Fields
	#region Methods
	public void Set_ShortCutList(int index)
    {
        // One cell more than the episode count: the extra cell is the end item in
        // OnUpdateTableViewForShortCut, so 3 episodes give 4 cells.
        tb_ShortCut.SetCellCount(Singleton<UIManager>.instance.list_EpisodeData.Count + 1);
        tb_ShortCut.SetFocusCellItemIndex(index);      
    }
    public void Clicked_ShortCut()
    {       
        if (b_Moving)
            return;
        b_Moving = true;
        if (b_Open)
            Close_ShortCut();
        else
            RequestEpisodeMap();
       
    }
    void Open_ShortCut()
    {
        Singleton<PopupManager>.instance.onEscapeAction = () =>
        {
            Close_ShortCut();
        };
        Singleton<SoundManager>.instance.PlaySound("worldmap_tap");
        GOHelper.setLayerRecursive(gameObject, LayerMask.NameToLayer("PopupLayer"));
        GetComponent<UIPanel>().depth = 6000;
        GetComponent<UIPanel>().sortingOrder = 6000;

        Set_ShortCutList(GlobalDataManager.UserData.userCurEpisode);

        // Slides the list along x from -320 to 18; ResetToBeginning restarts the tween so the new
        // from and to values apply from the start.
        obj_Tp.from = new Vector3(-320f, 0f, 0f);
        obj_Tp.to = new Vector3(18f, 0f, 0f);
        obj_Tp.enabled = true;
        obj_Tp.ResetToBeginning();

        obj_Ta.gameObject.SetActive(true);
        obj_Ta.from = 0f;
        obj_Ta.to = 0.7f;
        obj_Ta.enabled = true;
        obj_Ta.ResetToBeginning();

        // The front guard stays on until FinishedCallBack turns it off when the slide ends.
        Singleton<PopupManager>.instance.enableFrontGuard(true);
    }

    public void Close_ShortCut()
    {
        Singleton<PopupManager>.instance.onEscapeAction = EpisodeManager.episode.onEscape;
        Singleton<SoundManager>.instance.PlaySound("worldmap_close");


        obj_Tp.from = new Vector3(18f, 0f, 0f);
        obj_Tp.to = new Vector3(-320f, 0f, 0f);
        obj_Tp.enabled = true;
        obj_Tp.ResetToBeginning();

        obj_Ta.from = 0.7f;
        obj_Ta.to = 0f;
        obj_Ta.enabled = true;
        obj_Ta.ResetToBeginning();

        Singleton<PopupManager>.instance.enableFrontGuard(true);
    }
    public void FinishedCallBack()
    {
        Singleton<PopupManager>.instance.enableFrontGuard(false);

        // b_Open is still true here only when a closing slide has just ended; the else branch
        // handles the end of an opening slide.
        if (b_Open)
        {
            GOHelper.setLayerRecursive(gameObject, LayerMask.NameToLayer("UI"));
            GetComponent<UIPanel>().depth = 200;
            GetComponent<UIPanel>().sortingOrder = 200;
            b_Open = false;
            bc_ShortCutBtn.center = new Vector3(32f, 0.5f, 0f);
            bc_ShortCutBtn.size = new Vector3(116f, 104f, 0f);

            obj_Ta.gameObject.SetActive(false);
            // Emptying the shared list and the table means the next open fetches a fresh map
            // through RequestEpisodeMap.
            Singleton<UIManager>.instance.list_EpisodeData.Clear();
            tb_ShortCut.SetCellCount(0);
            tb_ShortCut.SetFocusCellItemIndex(0);
            
        }
        else
        {
            b_Open = true;
            bc_ShortCutBtn.center = new Vector3(400f, -356f, 0f);
            bc_ShortCutBtn.size = new Vector3(836f, 1136f, 0f);

        }
        b_Moving = false;
    }
    
    public void OnUpdateTableViewForShortCut(int index, GameObject obj)
    {
        ShortCutItem t_ShortCutItem = obj.GetComponent<ShortCutItem>();
        EpisodeData t_Data = null;
        bool b_IsLast = false;
        // An index inside the list gets its episode, and the index equal to Count is the trailing
        // end cell with null data; any higher index gets null data and is not last.
        if (index < Singleton<UIManager>.instance.list_EpisodeData.Count)           
            t_Data = Singleton<UIManager>.instance.list_EpisodeData[index];         
        else if (index == Singleton<UIManager>.instance.list_EpisodeData.Count)          
            b_IsLast = true;       
        t_ShortCutItem.Set_ShortCutItem(index, t_Data , b_IsLast);
          
    }

    void RequestEpisodeMap()
    {
        
        // Clears the guard set by Clicked_ShortCut, so taps still work while the reply is pending;
        // the reply sets it again just before opening.
        b_Moving = false;
        ToS_episodemap toserver = new ToS_episodemap();                      
        Singleton<NetworkManager>.instance.sendPacket(toserver, (res) =>
        {
            // A reply to an earlier tap while the list is already opening or open is ignored.
            if (b_Open || b_Moving)
                return;
            ToC_episodemap toclient = res as ToC_episodemap;
            Singleton<UIManager>.instance.list_EpisodeData = toclient.episodes;
            b_Moving = true;
            Open_ShortCut();
        });
    }

    #endregion Methods


}
