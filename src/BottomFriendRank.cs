/*
 * Shows friend stage rankings in one of three modes: a scrolling strip, a no-friend message, or
 * the guest's own score. Set_RankList finds the current user's entry and scrolls the clipped panel
 * to it with Set_Focus. It then places the end markers with Set_BaseLine and fills a fixed pool of
 * BottomRankItem slots with Set_ItemList, each slot at itemWidth times its data index. These steps
 * share friendCount and focus, so both are set before any of them runs.
 */
using System.Collections.Generic;
using UnityEngine;

public class BottomFriendRank : MonoBehaviour
{
    public UIPanel              panel;

    public GameObject           obj_Scroll;
    public GameObject           obj_NoFriend;

    public GameObject           obj_Guest;
    public BTLabel              txt_GuestMyScore;
    public BTLabel              txt_GuestMyName;
    public BTLabel              txt_GuestDesc;

    /// <summary>
    /// A fixed pool of item views that serves any number of entries; BottomRankItem moves and
    /// refills them as the strip scrolls.
    /// </summary>
    public List<BottomRankItem> list_FrinedRank;

    public Transform            baseLine_Left;
    public Transform            baseLine_Right;

    public BoxCollider          col_Left;
    public BoxCollider          col_Right;

    int                         friendCount;
    int                         focus;
    /// <summary>
    /// Horizontal spacing per entry, matching the 206 step that BottomRankItem uses when it
    /// recycles itself.
    /// </summary>
    float                       itemWidth   =   206f;

    private void OnDisable()
    {
        // Each disable puts the strip back at y -700, so every showing starts from the same place.
        transform.localPosition = new Vector3 ( 0f, -700f, 0f );
    }

    public void Set_RankList ( List<StageRankData> _data )
    {
        obj_Guest.SetActive ( false );
        obj_NoFriend.SetActive ( false );
        obj_Scroll.SetActive ( true );
        
        // An empty list gives friendCount 0 and focus 0.
        friendCount     = _data.Count;
        focus           = 0;

        for ( int i = 0; i < _data.Count; i++ )
        {
            if ( _data[ i ].userId == GlobalDataManager.UserData.userID )
            {
                focus   = i;
                Set_Focus ( focus );
                break;
            }
        }
        // This is also true when the user is at index 0 or not found at all; in the first case
        // Set_Focus(0) simply runs twice.
        if ( focus == 0 )
        {
            Set_Focus ( 0 );
        }

        Set_BaseLine ();
        Set_ItemList( _data );

        // Restarts this object's tween so the strip animates again on every refresh.
        GetComponent<TweenPosition> ().enabled = true;
        GetComponent<TweenPosition> ().ResetToBeginning ();
    }

    public void Set_NoFriend ()
    {
        obj_Guest.SetActive ( false );
        obj_Scroll.SetActive ( false );
        obj_NoFriend.SetActive ( true );

        // The no-friend and guest modes both place the strip at y -486 and their content at y -17
        // directly, with no tween.
        transform.localPosition         = new Vector3 ( 0f, -486f, 0f );
        obj_NoFriend.transform.localPosition    = new Vector3 ( 0f, -17f, 0f );

        BTLabel lab = obj_NoFriend.transform.Find ( "TXT_NoFriend" ).GetComponent<BTLabel> ();

        // Facebook logins get a different message key from every other login type.
        if (Singleton<UIManager> .instance.loginType == LOGINTYPE.FACEBOOK)
        {
            lab.text    = "SCE_FRRANK_STR_02";
        }
        else
        {
            lab.text    = "SCE_FRRANK_STR_01";
        }
    }

    public void Set_Guest ( StageRankData _data )
    {
        obj_Scroll.SetActive ( false );
        obj_NoFriend.SetActive ( false );
        obj_Guest.SetActive ( true );

        transform.localPosition         = new Vector3 ( 0f, -486f, 0f );
        obj_Guest.transform.localPosition   = new Vector3 ( 0f, -17f, 0f );

        txt_GuestMyScore.text           = StringHelper.toMonetaryString ( _data.score );
        txt_GuestMyName.text            = _data.userName;
    }

    void Set_BaseLine()
    {
        //기준점을 찍어줌
        if (friendCount < 4)
        {
            baseLine_Left.localPosition     = new Vector3 ( 0f, 0f, 0f );
            baseLine_Right.localPosition    = new Vector3 ( 430f + 2f, 0f, 0f );
        }
        else
        {
            baseLine_Left.localPosition = Vector3.zero;
            baseLine_Right.localPosition = new Vector3( (friendCount - 1) * itemWidth, 0f, 0f);
        }
    }

    void Set_ItemList ( List<StageRankData> _data )
    {
        // startIndex is the data entry shown by the first pool slot, chosen so the focused entry
        // is in view. With 10 friends and a pool of 5, focus 5 starts at 4 (showing 4–8), while
        // focus 7, 8 or 9 all start at 5, so the window ends at the last entry.
        int startIndex;
        if (focus == 0)
        {
            startIndex = 0;
        }
        else if ( friendCount >= list_FrinedRank.Count )
        {
            if (friendCount - 3 == focus )
            {
                startIndex = focus - 2;
            }
            else if (friendCount - 2 == focus)
            {

                startIndex = focus - 3;
            }
            else if(friendCount - 1 == focus)
            {
                startIndex = focus - 4;
            }
            else
            {
                startIndex = focus - 1;
            }
        }
        else 
        {
            startIndex = 0;
        }
        for ( int i = 0; i < list_FrinedRank.Count; i++ )
        {
            // Pool slots beyond the data count are hidden and parked at the origin.
            if ( i < _data.Count )
            {
                list_FrinedRank[ i ].gameObject.SetActive ( true );
                list_FrinedRank[ i ].Set_Rank ( _data[ startIndex + i ] , startIndex + i);
                list_FrinedRank[ i ].Set_Position ( new Vector3(itemWidth * ( startIndex + i), 0f, 0f) );
            }
            else
            {
                list_FrinedRank[ i ].gameObject.SetActive ( false );
                list_FrinedRank[ i ].Set_Position ( Vector3.zero );
            }
        }
    }

    void Set_Focus ( int focus )
    {
		// The panel moves left and its clipOffset moves right by the same amount, so the visible
		// window stays put while the content scrolls. Focus 0 or 1 shows the start. From
		// friendCount-2 onward the view is pinned near the end (friendCount-3 items, 22 units
		// adjusted). Otherwise it shows one item before the focus; for example, 10 friends at
		// focus 4 gives x -618 and clipOffset 618.
		if ( focus < 2 )
        {
			panel.transform.localPosition   = Vector3.zero;
			panel.clipOffset                = Vector2.zero;
		}
        else if (friendCount - 2 <= focus)
        {
            panel.transform.localPosition   = new Vector3(-itemWidth * ( friendCount - 3) + 22f, 0f, 0f);
            panel.clipOffset = new Vector2( itemWidth * ( friendCount - 3) - 22f, 0f);
        }
		else
        {
			panel.transform.localPosition   = new Vector3(-itemWidth * (focus - 1), 0f, 0f);
			panel.clipOffset                = new Vector2(itemWidth * (focus - 1), 0f);
		}
	}
}
