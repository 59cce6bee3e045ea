/*
 * Displays one ranking entry: rank with medal, name, score and profile picture. It also recycles
 * itself as the strip scrolls. When it touches the left or right tagged collider it jumps five
 * slots (5 × 206 = 1030 units), forward or back, and reloads from UIManager.list_StageRankData at
 * index ± 5. This lets a five-item pool cover a longer list, and it relies on index always holding
 * the data index currently shown.
 */
using UnityEngine;

public class BottomRankItem : MonoBehaviour
{
    public UI2DSprite   img_Profile;
    public UISprite     img_PicEmpty;
    public UISprite     img_Frame;
    public UISprite     img_Mask;

    public UISprite     img_Rank;
    public BTLabel      txt_Rank;
    public BTLabel      txt_Name;
    public BTLabel      txt_Score;

    public int          index;

    /// <summary>
    /// Records which profile was last requested, so a picture that arrives late for an earlier
    /// entry is ignored after the item has been refilled.
    /// </summary>
    private string      s_ProfileId;


    public void Set_Index(int _index)
    {
        index = _index;

    }

    public void Set_Rank( StageRankData data, int _index = 0 )
    {
        index   = _index;

        txt_Rank.text   = data.rank.ToString();
        txt_Score.text  = StringHelper.toMonetaryString ( data.score );

        Set_Profile ( data );

        Set_MedalImage( data.rank );
    }

    public void Set_Position ( Vector3 _pos )
    {
        transform.localPosition = _pos;
    }

    void Set_Profile ( StageRankData _data )
    {
        txt_Name.text       = _data.userName;

        // The current user is highlighted in gold, and their rank is stored in
        // UIManager.stageMyRank.
        if ( _data.userId == GlobalDataManager.UserData.userID )
        {
            txt_Name.color              = new Color(252.0f / 255.0f, 219.0f / 255.0f, 61.0f / 255.0f );
            img_Frame.spriteName        = "img_map_user_pic";

            img_Mask.color              = new Color(255.0f / 255.0f, 195.0f / 255.0f, 44.0f / 255.0f, 1.0f );
            Singleton<UIManager>.instance.stageMyRank = _data.rank;

        }
        else
        {
            txt_Name.color              = new Color ( 106.0f / 255.0f, 190.0f / 255.0f, 245.0f / 255.0f ); ;
            img_Frame.spriteName        = "img_map_friends_pic";
            img_Mask.color              = new Color( 156.0f / 255.0f, 176.0f / 255.0f, 187.0f / 255.0f, 1.0f );
        }

        s_ProfileId = _data.snsId;
        // Only userType 2 with a non-empty snsId shows a picture; every other entry shows the
        // empty placeholder.
        if ( _data.userType == 2 && _data.snsId.Length > 0 )
        {
            // 페이스북 유저
            img_Profile.gameObject.SetActive ( true );
            img_PicEmpty.gameObject.SetActive ( false );
            // GetProfile returns a sprite straight away, which is assigned below, and may call
            // back later. The callback only applies if this item still shows the same snsId.
            Sprite      from    = Singleton<UIManager>.instance.GetProfile ( _data.snsId , ( Sprite sprite ) =>
            {
                if ( img_Profile != null && s_ProfileId == _data.snsId )
                {
                    img_Profile.sprite2D = sprite;
                }
            } );

            img_Profile.sprite2D    = from;
        }
        else
        {
            img_Profile.gameObject.SetActive ( false );
            img_PicEmpty.gameObject.SetActive ( true );
        }
    }

    void Set_MedalImage ( int rank )
    {
        // Ranks 1–3 get medals 01–03, and any other rank, including 0, gets medal 04. Ranks 1 and
        // 3 share an edge colour.
        switch ( rank )
        {
            case 1:
                img_Rank.spriteName     = "icon_medal_01";
                txt_Rank.effectColor    = new Color ( 167f / 255f, 66f / 255f, 0f / 255f );
                break;

            case 2:
                img_Rank.spriteName     = "icon_medal_02";
                txt_Rank.effectColor    = new Color ( 86f / 255f, 86f / 255f, 86f / 255f );
                break;

            case 3:
                img_Rank.spriteName     = "icon_medal_03";
                txt_Rank.effectColor    = new Color ( 167f / 255f, 66f / 255f, 0f / 255f );
                break;

            default:
                img_Rank.spriteName     = "icon_medal_04";
                txt_Rank.effectColor    = new Color ( 0f / 255f, 85f / 255f, 145f / 255f );
                break;
        }
    }

    public void OnTriggerEnter ( Collider col )
    {
        // 좌측에서 우측으로 스크롤
        if ( col.gameObject.CompareTag ( "ColliderLeft_FR" ) )
        {
            MoveRight_Episode ();
        }
        // 우측에서 좌측으로 스크롤
        else if ( col.gameObject.CompareTag ( "ColliderRight_FR" ) )
        {
            MoveLeft_Episode ();
        }
    }

    public void MoveRight_Episode ()
    {
        // Example with 12 entries: index 2 jumps to 7, but index 7 stays put because 12 ≥ 12.
        if ( index + 5 >= Singleton<UIManager>.instance.list_StageRankData.Count )
        {
            return;
        }
        Set_Position ( new Vector3 ( transform.localPosition.x + (206f * 5f), 0f, 0f ) );
        // The new index is passed in so the next jump counts from the entry now shown.
        Set_Rank(Singleton<UIManager>.instance.list_StageRankData [ index + 5 ] , index + 5);
    }

    public void MoveLeft_Episode ()
    {
        // Example: index 6 jumps back to 1, while index 4 stays put.
        if ( index - 5 < 0 )
        {
            return;
        }

        Set_Position ( new Vector3 ( transform.localPosition.x - (206f * 5f), 0f, 0f ) );
        Set_Rank ( Singleton<UIManager>.instance.list_StageRankData [ index - 5 ] , index - 5);
    }
}
