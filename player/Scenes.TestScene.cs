// The scroll test screen: what TestStage and TestScrollManager find in it (UI Root/Camera/Scroll View), and a column of stage nodes.
using UnityEngine;

public static partial class Scenes
{
    static void TestScene()
    {
        Obj("UI Root", "UIRoot");
        Obj("UI Root/Camera", "Camera", "UICamera").AddComponent<TestSceneHost>();
        var view = Obj("UI Root/Camera/Scroll View", "UIPanel", "UIScrollView", "TestScrollManager");
        view.GetComponent<UIScrollView>().movement = UIScrollView.Movement.Vertical;
        for (int i = 0; i < TestSceneHost.Count; i++) Obj("UI Root/Camera/Scroll View/Stage" + i, "TestStage", "TestItem");
        Activate();
    }
}

// The host's part of the screen: lays the stage nodes out down the view once their Awake has found it (InitStage), and,
// as UICamera does, lets the mouse (the player's down/move/up lines) drag the scroll view over the frames it is held.
public class TestSceneHost : MonoBehaviour
{
    public const int Count = 10, Gap = 200;
    UIScrollView view;
    Vector3 last;
    bool held;

    void Start()
    {
        view = GameObject.Find("UI Root/Camera/Scroll View").GetComponent<UIScrollView>();
        var nodes = view.GetComponentsInChildren<TestStage>();
        for (int i = 0; i < nodes.Length; i++) nodes[i].InitStage(i, new Vector3(0f, -i * Gap, 0f));
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0)) { view.Press(held = true); last = Input.mousePosition; }
        else if (Input.GetMouseButtonUp(0)) view.Press(held = false);
        else if (held && Input.mousePosition != last)
        {
            view.Drag(Input.mousePosition - last);
            last = Input.mousePosition;
        }
    }
}
