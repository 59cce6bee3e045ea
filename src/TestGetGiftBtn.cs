/*
 * Holds inspector-editable defaults for a test gift: type, count, code and message key.
 */
using UnityEngine;
using JsonFx.Json;

public class TestGetGiftBtn : MonoBehaviour
{
    public int gift_Type    = (int)ITEM_CODE.IT_CTPWR;
    public int gift_Count   = 1;
    public string gift_Code = "BS_SWAP";
    public string gift_MessageKey = ("MT_STAGE_CLEAR_RWD");
}
