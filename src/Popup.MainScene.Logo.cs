/*
 * EndFrame waits one second through Invoke, then tells popupTitle the logo has ended.
 */
using UnityEngine;

public class Logo : MonoBehaviour
{
    public RectTransform m_logoSallyTr;
    public PopupTitle popupTitle;

    public void SetSallyZ()
    {
        m_logoSallyTr.SetAsLastSibling();
    }

    public void EndFrame()
    {
        Invoke("InvokeSetState", 1.0f);
    }

    private void InvokeSetState()
    {
        this.popupTitle.onLogoEnd();
    }
}
