// Scene builders: for each scene the scripts load, only the objects they find in it by name or type,
// with their components (no layout, no art). Roots are built inactive, then switched on in order.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static partial class Scenes
{
    public static string TestSceneName = Environment.GetEnvironmentVariable("PLAYER_TEST_SCENE") ?? "TestScroll";

    public static void Register()
    {
        UnityHost.RegisterScene("Title", Title);
        UnityHost.RegisterScene("Episode", Episode);
        UnityHost.RegisterScene("Ingame", Ingame);
        UnityHost.RegisterScene("Challenge", Challenge);
        UnityHost.RegisterScene("Character", Character);
        UnityHost.RegisterScene(TestSceneName, TestScene);
        ShopPrefabs();
        MailPrefabs();
        SettingsPrefabs();
        EventPrefabs();
    }

    static readonly List<GameObject> roots = new List<GameObject>();

    // Blank objects along PATH (made on first use, the root inactive until Activate), with the game's components named.
    public static GameObject Obj(string path, params string[] components)
    {
        string[] parts = path.Split('/');
        GameObject go = roots.Find(r => r != null && r.name == parts[0]);
        if (go == null)
        {
            go = UnityHost.Blank(parts[0]);
            go.SetActive(false);
            roots.Add(go);
        }
        for (int i = 1; i < parts.Length; i++)
        {
            Transform c = null;
            for (int k = 0; k < go.transform.childCount; k++)
                if (go.transform.GetChild(k).name == parts[i]) c = go.transform.GetChild(k);
            go = c != null ? c.gameObject : UnityHost.Blank(parts[i], go.transform);
        }
        foreach (string name in components) Add(go, name);
        return go;
    }

    public static Component Add(GameObject go, string typeName)
    {
        Type t = GameType(typeName);
        if (t == null) return null;
        return go.GetComponent(t) ?? go.AddComponent(t);
    }

    // The T on go, added if it has none.
    static T GetOrAdd<T>(GameObject go) where T : Component => go.GetComponent<T>() ?? go.AddComponent<T>();

    public static Type GameType(string name) =>
        Type.GetType(name + ", Game") ?? Type.GetType(name + ", UnityStandIn") ?? Type.GetType("UnityEngine." + name + ", UnityStandIn");

    public static void Set(Component c, string field, object value)
    {
        if (c == null) return;
        var f = c.GetType().GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        f?.SetValue(c, value);
    }

    public static void Activate()
    {
        foreach (var r in roots) if (r != null) r.SetActive(true);
        roots.Clear();
    }
}
