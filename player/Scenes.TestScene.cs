// The scroll test screen: what TestStage and TestScrollManager find in it (UI Root/Camera/Scroll View, dragged through its
// UIDragScrollView), the TestSceneManager that lays it out, and a column of stage nodes.
using UnityEngine;

public static partial class Scenes
{
    static void TestScene()
    {
        Obj("UI Root", "UIRoot", "TestSceneManager");
        Obj("UI Root/Camera", "Camera", "UICamera");
        var view = Obj("UI Root/Camera/Scroll View", "UIPanel", "UIScrollView", "TestScrollManager", "UIDragScrollView");
        view.GetComponent<UIScrollView>().movement = UIScrollView.Movement.Vertical;
        for (int i = 0; i < 10; i++) Obj("UI Root/Camera/Scroll View/Stage" + i, "TestStage", "TestItem");
        Activate();
    }
}
