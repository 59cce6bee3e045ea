// The host's part, as Unity's player does it: builds the scenes, runs frames paced to the real clock,
// turns typed lines into touches and keys, and prints what the screen shows.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--data") UnityHost.DataPath = args[i + 1];
            else if (args[i] == "--test-scene") Scenes.TestSceneName = args[i + 1];
        }
        string scene = Environment.GetEnvironmentVariable("PLAYER_SCENE") ?? "Title";
        Scenes.Register();
        UnityEngine.SceneManagement.SceneManager.LoadScene(scene);
        UnityHost.Frame();

        var lines = new BlockingCollection<string>();
        var reader = new Thread(() =>
        {
            string line;
            while ((line = Console.In.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true };
        reader.Start();

        while (!UnityHost.QuitRequested)
        {
            if (!lines.TryTake(out string line))
            {
                if (lines.IsCompleted) break;
                UnityHost.RunRealtime(0f);
                continue;
            }
            if (!Commands.Run(line.Trim())) break;
            UnityHost.RunRealtime(0f);
        }
        return 0;
    }
}
