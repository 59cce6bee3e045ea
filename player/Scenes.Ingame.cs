// The Ingame scene: what GameManager, GameInput and the in-game UI find in it.
using UnityEngine;

public static partial class Scenes
{
    static void Ingame()
    {
        Activate();
    }
}
