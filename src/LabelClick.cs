/*
 * Passes the URL under the last UICamera touch point on this object's UILabel to onclick.
 */
using UnityEngine;
using System;

public class LabelClick : MonoBehaviour {

    public Action<string> onclick;
    public void OnClick()
    {
        UILabel label = GetComponent<UILabel>();
        String url = label.GetUrlAtPosition(UICamera.lastWorldPosition);
        if (onclick != null)
        {
            onclick(url);
        }
    }
}
