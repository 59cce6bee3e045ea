/*
 * A test list item with a count label; SetItem does nothing with its index.
 */
using UnityEngine;

public class TestItem : MonoBehaviour
{
    public UILabel txt_Num;

    public void SetItem(int _index)
    {
    }
}
