/*
 * Shows one item tip panel at a time while an item is being aimed, and closes them. Each Show
 * method opens its panel and stores an optional callback. CloseTipUI is the close path after an
 * item succeeds: it hides all panels, removes the dim, puts the next-block object back on its
 * normal layer and resumes play unless a burst is running. Clicked_Close is the cancel path: it
 * also runs the stored callback, re-enables the booster, refreshes the item buttons and always
 * returns to GS_PLAY. Both paths do nothing while the game is paused.
 */
using UnityEngine;

public class BottomItemTipUI : MonoBehaviour
{
    public BlockChangeUI changeTipUI;
    public GameObject singleTipUI;
    public GameObject thunderTipUI;
    public GameObject hammerTipUI;
    public GameObject colorBombTipUI;

    /// <summary>
    /// Overwritten by each Show method and run only by Clicked_Close. Both close paths clear it.
    /// </summary>
    System.Action closeCallBack = null;

    public void ActiveOffAllTipUI()
    {
        changeTipUI.gameObject.SetActive(false);
        singleTipUI.SetActive(false);
        thunderTipUI.SetActive(false);
        hammerTipUI.SetActive(false);
        colorBombTipUI.SetActive(false);
    }

    public void ShowChangeTipUI(System.Action _closeCallBack = null)
    {
        closeCallBack = _closeCallBack;

        changeTipUI.gameObject.SetActive(true);
        changeTipUI.setupBlocks();
    }

    public void ShowSingleTipUI(System.Action _closeCallBack = null)
    {   
        closeCallBack = _closeCallBack;

        singleTipUI.gameObject.SetActive(true);
    }

    public void ShowColorBombTipUI(System.Action _closeCallBack = null)
    {        
        closeCallBack = _closeCallBack;

        colorBombTipUI.SetActive(true);
    }
    public void ShowThunderTipUI(System.Action _closeCallBack = null)
    {
        closeCallBack = _closeCallBack;
        thunderTipUI.gameObject.SetActive(true);
    }

    public void ShowHammerTipUI(System.Action _closeCallBack = null)
    {
        closeCallBack = _closeCallBack;
        hammerTipUI.gameObject.SetActive(true);
    }

    public void CloseTipUI()
    {
    	GameManager gm = GameManager.instance;
    	if (gm.pause)
    		return;

        gm.b_ItemUsing = false;

        gm.setDimmedMode(false, true);

        ActiveOffAllTipUI();

        gm.setFrontUILayer(gm.blockUI.getNextBlockObject(), false);
        
        // A burst already in progress is left to finish rather than being forced back into play.
        if (gm.gameState != GameState.GS_BURST)
        {
            gm.ChangeGameStatus(GameState.GS_PLAY);
        }
        closeCallBack = null;
        transform.gameObject.SetActive(false);
    }

    public void Clicked_Close()
    {
		GameManager gm = GameManager.instance;

		if (gm.pause)
			return;

		gm.b_EnableProcessBooster = true;
        gm.b_ItemUsing = false;

        // Runs before the dim is removed and the buttons are refreshed.
        if(closeCallBack != null)
        {
            closeCallBack();
        }

        gm.setDimmedMode(false, true);

        gm.bottomUI.refreshItemBtn();

        ActiveOffAllTipUI();

        gm.setFrontUILayer(gm.blockUI.getNextBlockObject(), false);
        gm.ChangeGameStatus(GameState.GS_PLAY);

        closeCallBack = null;
        transform.gameObject.SetActive(false);
    }
}
