// The scroll test screen: what TestStage and TestScrollManager find in it.
using UnityEngine;

public static partial class Scenes
{
    static void TestScene()
    {
        Activate();
    }
}
