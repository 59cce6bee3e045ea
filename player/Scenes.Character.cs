// The Character scene: what CharacterSceneManager and PanelCharacterList find in it.
using UnityEngine;

public static partial class Scenes
{
    static void Character()
    {
        Activate();
    }
}
