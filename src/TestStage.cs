/*
 * Scales a stage marker by its distance from the scroll panel's clip offset. InitStage sets the
 * starting scale, and Update rescales it while the view is dragged. Awake must run before
 * InitStage, which reads the panel and the scroll manager.
 */
using UnityEngine;

public class TestStage : MonoBehaviour
{
    public int index;
    TestScrollManager scrollManager;
    UIPanel panel;
    UIScrollView scrollView;

    float originDistance;
    float distance;


    Vector3 originPosition = Vector3.zero;
    void Awake()
    {
        // All three components come from one object found by its scene path.
        scrollManager = GameObject.Find("UI Root/Camera/Scroll View").GetComponent<TestScrollManager>();
        panel = GameObject.Find("UI Root/Camera/Scroll View").GetComponent<UIPanel>();
        scrollView = GameObject.Find("UI Root/Camera/Scroll View").GetComponent<UIScrollView>();
    }
    void Update()
    {
        // Scale changes only during a drag.
        if (scrollView.isDragging)
        {

            if (originPosition.y <= 0)
            {
                // A stage at y -200 set up at clip offset 0 has originDistance 200. Dragging to
                // clipOffset.y -200 gives distance 0 and the full maxSize scale.
                distance = Mathf.Abs(originDistance + panel.clipOffset.y);
                transform.localScale = new Vector3(scrollManager.maxSize - (distance * 0.001f), scrollManager.maxSize - (distance * 0.001f), 1);
            }
            else
            {
                distance = Mathf.Abs(originDistance - panel.clipOffset.y);
                transform.localScale = new Vector3(scrollManager.maxSize - (distance * 0.001f), scrollManager.maxSize - (distance * 0.001f), 1);
            }
        }
    }

    public void InitStage(int _Index, Vector3 _pos)
    {
        index = _Index;
        transform.name = _Index.ToString();
        transform.localPosition = _pos;
        originPosition = _pos;
        // Stages at or below zero and those above zero combine the clip offset and y with opposite
        // signs, matched by the two Update branches.
        if (originPosition.y <= 0)
        {
            originDistance = panel.clipOffset.y - originPosition.y;
        }
        else
        {
            originDistance = panel.clipOffset.y + originPosition.y;
        }
        // With maxSize 1.5 and originDistance 200, the scale is 1.3. Each 1000 units of distance
        // removes 1.0 of scale.
        transform.localScale = new Vector3(scrollManager.maxSize - (originDistance * 0.001f), scrollManager.maxSize - (originDistance * 0.001f), 1);
    }
}
