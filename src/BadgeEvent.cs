/*
 * Builds a small badge widget from a GoodsBadgeType. Set_Badge first aims the arrow sprites. For
 * NONE it hides the whole object; for any other type it shows the object and calls Set_Title and
 * Set_BG. Those two methods switch on the stored type field rather than a parameter, so that field
 * must be set before either runs. Set_Title picks the label text and its edge colour, and Set_BG
 * tints the body and arrow sprites. Set_Position places the badge and restarts a small bobbing
 * tween from that spot, and Set_Depth stacks the six visual parts in a fixed draw order.
 */
using UnityEngine;

public class BadgeEvent : MonoBehaviour
{
    public UISprite     img_BadgeShadow;
    public UISprite     img_BadgeInner;
    public UISprite     img_BadgeOutline;
    public UISprite     img_BadgeArrowInner;
    public UISprite     img_BadgeArrowOutline;
    public BTLabel      txt_Badge;
    public GameObject   obj_LimitParticle;
    public TweenPosition    tp_Badge;

    /// <summary>
    /// Set_Title and Set_BG read this field instead of taking the type as an argument, which is why
    /// Set_Badge assigns it before anything else.
    /// </summary>
    public GoodsBadgeType   type;

    /// <summary>
    /// _ArrowDirectionRight mirrors the arrow around the Y axis (0 or 180 degrees). _ArrowPosDown
    /// puts the arrow below the badge at y -19/-20, or above it at y 19/20 with a 180-degree Z turn
    /// so it points the other way. param is only read for PERSENT.
    /// </summary>
    public void Set_Badge ( GoodsBadgeType type, bool _ArrowDirectionRight = true, bool _ArrowPosDown = true, string param = "")
    {
        this.type = type;

        // Despite its name, this value is passed to Quaternion.Euler as the Z rotation angle, not
        // used as a position.
        float       f_PosY      = 0f;
        float       f_Rotation  = 0f;

        if ( _ArrowDirectionRight == true )
        {
            f_Rotation  = 0f;
        }
        else
        {
            f_Rotation  = 180f;
        }

        if ( _ArrowPosDown == true )
        {
            // 화살표가 아래에서 위로 향할때
            f_PosY  = 0f;
            // The outline arrow sits one unit further out than the inner arrow in both placements,
            // so its edge shows around the inner sprite.
            img_BadgeArrowInner.transform.localPosition = new Vector3 ( 0f, -19f, 0f );
            img_BadgeArrowOutline.transform.localPosition = new Vector3 ( 0f, -20f, 0f );
        }
        else
        {
            // 화살표가 위에서 아래로 향할때
            f_PosY  = 180f;
            img_BadgeArrowInner.transform.localPosition = new Vector3 ( 0f, 19f, 0f );
            img_BadgeArrowOutline.transform.localPosition = new Vector3 ( 0f, 20f, 0f );
        }
        // Example: right=false and down=false give Euler(0, 180, 180), which mirrors the arrow
        // horizontally and flips it vertically, with the arrows placed at y 19 and 20.
        img_BadgeArrowInner.transform.localRotation = Quaternion.Euler ( 0f, f_Rotation, f_PosY );
        img_BadgeArrowOutline.transform.localRotation = Quaternion.Euler ( 0f, f_Rotation, f_PosY );

        // NONE hides the badge and returns without touching the text or colours, so they keep
        // whatever the previous type set until the next visible type overwrites them.
        switch ( type )
        {
            case GoodsBadgeType.NONE:
                gameObject.SetActive ( false );
                break;

            default:
                gameObject.SetActive ( true );
                // The body sprites are turned off here, but Set_BG switches them back on straight
                // away, so for every visible type they end up active.
                img_BadgeShadow.gameObject.SetActive ( false );
                img_BadgeInner.gameObject.SetActive ( false );
                img_BadgeOutline.gameObject.SetActive ( false );
                Set_Title ( param );
                Set_BG ();
                break;
        }
    }

    void Set_Title ( string param )
    {
        // This must be reset to true on every call. After a PERSENT badge turns it off, a later
        // type would otherwise display its key string as raw text.
        txt_Badge.usingStrTable = true;
        switch ( type )
        {
            case GoodsBadgeType.NONE:       txt_Badge.text  = string.Empty;                             break;
            // Colours are 0–255 channel values divided by 255 to get Unity's 0–1 range, with alpha
            // left at 1. For most types the edge colour equals the outline colour Set_BG uses, but
            // NEW and EVENT use slightly different values.
            case GoodsBadgeType.HOT:        txt_Badge.text  = "SHOP_HOT";       txt_Badge.effectColor   = new Color ( 110.0f / 255.0f, 8.0f / 255.0f, 10.0f / 255.0f ); break;
            case GoodsBadgeType.NEW:        txt_Badge.text  = "SHOP_NEW";       txt_Badge.effectColor   = new Color ( 110.0f / 255.0f, 43.0f / 255.0f, 8.0f / 255.0f ); break;
            case GoodsBadgeType.EVENT:      txt_Badge.text  = "SHOP_EVENT";     txt_Badge.effectColor   = new Color ( 28.0f / 255.0f, 8.0f / 255.0f, 110.0f / 255.0f ); break;
            case GoodsBadgeType.DOUBLE:     txt_Badge.text  = "SHOP_TWICE";     txt_Badge.effectColor   = new Color ( 8.0f / 255.0f, 20.0f / 255.0f, 110.0f / 255.0f ); break;
            case GoodsBadgeType.LIMIT:      txt_Badge.text  = "SHOP_LIMIT";     txt_Badge.effectColor   = new Color ( 113.0f / 255.0f, 77.0f / 255.0f, 8.0f / 255.0f ); break;
            case GoodsBadgeType.INUSE:      txt_Badge.text  = "BUDDY_INUSE";    txt_Badge.effectColor   = new Color ( 33.0f / 255.0f, 69.0f / 255.0f, 175.0f / 255.0f ); break;
            case GoodsBadgeType.MAX:        txt_Badge.text  = "BUDDY_LEVEL_MAX2";     txt_Badge.effectColor   = new Color ( 4.0f / 255.0f, 104.0f / 255.0f, 23.0f / 255.0f ); break;
            case GoodsBadgeType.PERSENT:    
                // PERSENT is the only type that shows caller-supplied text directly instead of
                // looking it up as a string-table key.
                txt_Badge.usingStrTable = false;
                txt_Badge.text          = param;    
                txt_Badge.effectColor   = new Color ( 93.0f / 255.0f, 140.0f / 255.0f, 40.0f / 255.0f ); 
                break;
            case GoodsBadgeType.CHANCE:     txt_Badge.text  = "SHOP_CHANCE";    txt_Badge.effectColor   = new Color ( 110.0f / 255.0f, 8.0f / 255.0f, 10.0f / 255.0f ); break;
            // CHANCEDISABLE reuses the CHANCE text key but draws it in grey.
            case GoodsBadgeType.CHANCEDISABLE:     txt_Badge.text  = "SHOP_CHANCE";    txt_Badge.effectColor   = new Color ( 65.0f / 255.0f, 65.0f / 255.0f, 65.0f / 255.0f ); break;
        }
    }

    void Set_BG ()
    {
        // The particle object is cleared first so that only LIMIT leaves it on. Without this,
        // switching a badge from LIMIT to another type would leave the particles running.
        obj_LimitParticle.SetActive ( false );

        img_BadgeShadow.gameObject.SetActive ( true );
        img_BadgeInner.gameObject.SetActive ( true );
        img_BadgeOutline.gameObject.SetActive ( true );
        // In every case the inner body and inner arrow share one colour, and the outline and
        // outline arrow share another, so the arrow reads as part of the badge shape.
        switch ( type )
        {
            case GoodsBadgeType.NONE:
                gameObject.SetActive ( false );
                break;

            case GoodsBadgeType.HOT:
                img_BadgeInner.color            = new Color ( 213.0f / 255.0f, 53.0f / 255.0f, 41.0f / 255.0f );
                img_BadgeArrowInner.color       = new Color ( 213.0f / 255.0f, 53.0f / 255.0f, 41.0f / 255.0f );
                img_BadgeOutline.color          = new Color ( 110.0f / 255.0f, 8.0f / 255.0f, 10.0f / 255.0f );
                img_BadgeArrowOutline.color     = new Color ( 110.0f / 255.0f, 8.0f / 255.0f, 10.0f / 255.0f );
                break;

            case GoodsBadgeType.NEW:
                img_BadgeInner.color            = new Color ( 242.0f / 255.0f, 130.0f / 255.0f, 44.0f / 255.0f );
                img_BadgeArrowInner.color       = new Color ( 242.0f / 255.0f, 130.0f / 255.0f, 44.0f / 255.0f );
                img_BadgeOutline.color          = new Color ( 116.0f / 255.0f, 49.0f / 255.0f, 11.0f / 255.0f );
                img_BadgeArrowOutline.color     = new Color ( 116.0f / 255.0f, 49.0f / 255.0f, 11.0f / 255.0f );
                break;

            case GoodsBadgeType.EVENT:
                img_BadgeInner.color            = new Color ( 105.0f / 255.0f, 68.0f / 255.0f, 198.0f / 255.0f );
                img_BadgeArrowInner.color       = new Color ( 105.0f / 255.0f, 68.0f / 255.0f, 198.0f / 255.0f );
                img_BadgeOutline.color          = new Color ( 14.0f / 255.0f, 27.0f / 255.0f, 114.0f / 255.0f );
                img_BadgeArrowOutline.color     = new Color ( 14.0f / 255.0f, 27.0f / 255.0f, 114.0f / 255.0f );
                break;

            case GoodsBadgeType.DOUBLE:
                img_BadgeInner.color            = new Color ( 41.0f / 255.0f, 57.0f / 255.0f, 213.0f / 255.0f );
                img_BadgeArrowInner.color       = new Color ( 41.0f / 255.0f, 57.0f / 255.0f, 213.0f / 255.0f );
                img_BadgeOutline.color          = new Color ( 8.0f / 255.0f, 20.0f / 255.0f, 110.0f / 255.0f );
                img_BadgeArrowOutline.color     = new Color ( 8.0f / 255.0f, 20.0f / 255.0f, 110.0f / 255.0f );
                break;

            case GoodsBadgeType.LIMIT:
                img_BadgeInner.color            = new Color ( 252.0f / 255.0f, 221.0f / 255.0f, 51.0f / 255.0f );
                img_BadgeArrowInner.color       = new Color ( 252.0f / 255.0f, 221.0f / 255.0f, 51.0f / 255.0f );
                img_BadgeOutline.color          = new Color ( 113.0f / 255.0f, 77.0f / 255.0f, 8.0f / 255.0f );
                img_BadgeArrowOutline.color     = new Color ( 113.0f / 255.0f, 77.0f / 255.0f, 8.0f / 255.0f );
                // LIMIT is the only type that enables the particle object.
                obj_LimitParticle.SetActive ( true );
                break;

            case GoodsBadgeType.INUSE:
                img_BadgeInner.color            = new Color ( 73.0f / 255.0f, 154.0f / 255.0f, 229.0f / 255.0f );
                img_BadgeArrowInner.color       = new Color ( 73.0f / 255.0f, 154.0f / 255.0f, 229.0f / 255.0f );
                img_BadgeOutline.color          = new Color ( 33.0f / 255.0f, 69.0f / 255.0f, 175.0f / 255.0f );
                img_BadgeArrowOutline.color     = new Color ( 33.0f / 255.0f, 69.0f / 255.0f, 175.0f / 255.0f );
                break;

            case GoodsBadgeType.MAX:
                img_BadgeInner.color            = new Color ( 25.0f / 255.0f, 176.0f / 255.0f, 25.0f / 255.0f );
                img_BadgeArrowInner.color       = new Color ( 25.0f / 255.0f, 176.0f / 255.0f, 25.0f / 255.0f );
                img_BadgeOutline.color          = new Color ( 4.0f / 255.0f, 104.0f / 255.0f, 23.0f / 255.0f );
                img_BadgeArrowOutline.color     = new Color ( 4.0f / 255.0f, 104.0f / 255.0f, 23.0f / 255.0f );
                break;

            case GoodsBadgeType.PERSENT:
                img_BadgeInner.color            = new Color ( 158.0f / 255.0f, 225.0f / 255.0f, 78.0f / 255.0f );
                img_BadgeArrowInner.color       = new Color ( 158.0f / 255.0f, 225.0f / 255.0f, 78.0f / 255.0f );
                img_BadgeOutline.color          = new Color ( 93.0f / 255.0f, 140.0f / 255.0f, 40.0f / 255.0f );
                img_BadgeArrowOutline.color     = new Color ( 93.0f / 255.0f, 140.0f / 255.0f, 40.0f / 255.0f );
                break;

            case GoodsBadgeType.CHANCE:
                // CHANCE uses exactly the same palette as HOT.
                img_BadgeInner.color            = new Color ( 213.0f / 255.0f, 53.0f / 255.0f, 41.0f / 255.0f );
                img_BadgeArrowInner.color       = new Color ( 213.0f / 255.0f, 53.0f / 255.0f, 41.0f / 255.0f );
                img_BadgeOutline.color          = new Color ( 110.0f / 255.0f, 8.0f / 255.0f, 10.0f / 255.0f );
                img_BadgeArrowOutline.color     = new Color ( 110.0f / 255.0f, 8.0f / 255.0f, 10.0f / 255.0f );
                break;

            case GoodsBadgeType.CHANCEDISABLE:
                img_BadgeInner.color            = new Color ( 142.0f / 255.0f, 142.0f / 255.0f, 142.0f / 255.0f );
                img_BadgeArrowInner.color       = new Color ( 142.0f / 255.0f, 142.0f / 255.0f, 142.0f / 255.0f );
                img_BadgeOutline.color          = new Color ( 65.0f / 255.0f, 65.0f / 255.0f, 65.0f / 255.0f );
                img_BadgeArrowOutline.color     = new Color ( 65.0f / 255.0f, 65.0f / 255.0f, 65.0f / 255.0f );
                break;
        }
    }

    /// <summary>
    /// The tween runs from the new position to 3 units above it, and ResetToBeginning restarts it
    /// from the start. For example, position (10, 50, 0) bobs between y 50 and y 53 over 0.78
    /// seconds.
    /// </summary>
    public void Set_Position ( Vector3 _position )
    {
        transform.localPosition = _position;
        // The tween is optional; without one, the badge is simply moved.
        if ( tp_Badge != null )
        {
            tp_Badge.from       = transform.localPosition;
            tp_Badge.to         = transform.localPosition + new Vector3 ( 0f, 3f, 0f );
            tp_Badge.duration   = 0.78f;
            tp_Badge.enabled    = true;
            tp_Badge.ResetToBeginning ();
        }
    }

    /// <summary>
    /// Uses six consecutive depths, from _depth for the shadow at the back to _depth+5 for the
    /// label in front. For example, _depth 10 occupies 10 to 15, so neighbouring widgets need to
    /// leave that gap.
    /// </summary>
    public void Set_Depth ( int _depth )
    {
        img_BadgeShadow.depth           = _depth;
        img_BadgeInner.depth            = _depth + 1;
        img_BadgeOutline.depth          = _depth + 2;
        img_BadgeArrowInner.depth       = _depth + 3;
        img_BadgeArrowOutline.depth     = _depth + 4;
        txt_Badge.depth                 = _depth + 5;
    }
}
