// The Challenge scene: what ChallengeUI finds in it.
using UnityEngine;

public static partial class Scenes
{
    static void Challenge()
    {
        Activate();
    }
}
