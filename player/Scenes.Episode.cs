// The Episode scene (the lobby): what EpisodeManager, PanelEpisode and the panels find in it.
using UnityEngine;

public static partial class Scenes
{
    static void Episode()
    {
        Activate();
    }
}
