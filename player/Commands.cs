// The player's typed lines: tap, down/move/up, key, wait, show, pause/resume, quit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

public static class Commands
{
    /// <summary>
    /// Runs one typed line and returns false only for quit, so the caller can stop reading. Blank
    /// lines and lines starting with # are skipped and return true, which keeps the loop going.
    /// </summary>
    public static bool Run(string line)
    {
        if (line.Length == 0 || line.StartsWith("#")) return true;
        // Splits off at most one word. "tap UI Root/UICam/btn_Gacha" gives the command "tap" and
        // the rest "UI Root/UICam/btn_Gacha", so a path with spaces stays whole.
        string[] w = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        string rest = w.Length > 1 ? w[1].Trim() : "";
        switch (w[0])
        {
            case "quit": return false;
            // The argument is parsed with the invariant culture, so a fraction such as 0.5 must
            // use a dot.
            case "wait": UnityHost.RunRealtime(float.Parse(rest, CultureInfo.InvariantCulture)); break;
            case "show": Console.Write(Show(rest)); break;
            case "tap":
                var go = FindObject(rest);
                if (go == null) Console.WriteLine("no active object: " + rest);
                else UICamera.Tap(go);
                break;
            // down and move pass true as SetMouse's second argument and up passes false. The point
            // is either two numbers or an object path, as ScreenPoint reads it.
            case "down": case "move": case "up":
                if (!ScreenPoint(rest, out Vector3 p)) Console.WriteLine("no point: " + rest);
                else UnityHost.SetMouse(p, w[0] != "up");
                break;
            case "key":
                // Enum.TryParse ignores case here, so "space" and "Space" both name KeyCode.Space.
                if (Enum.TryParse(rest, true, out KeyCode key)) UnityHost.PressKey(key);
                else Console.WriteLine("no key: " + rest);
                break;
            case "pause": UnityHost.Pause(true); break;
            case "resume": UnityHost.Pause(false); break;
            default: Console.WriteLine("unknown command: " + line); break;
        }
        return true;
    }

    /// <summary>
    /// Two invariant-culture numbers are taken as screen coordinates as they stand, so "100 250"
    /// gives (100, 250, 0). Anything else is looked up as an object and projected through
    /// Camera.main. It fails when either the object or the camera is missing.
    /// </summary>
    static bool ScreenPoint(string arg, out Vector3 p)
    {
        p = Vector3.zero;
        string[] xy = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
            && float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
        {
            p = new Vector3(x, y, 0f);
            return true;
        }
        var go = FindObject(arg);
        if (go == null || Camera.main == null) return false;
        p = Camera.main.WorldToScreenPoint(go.transform.position);
        return true;
    }

    // A hierarchy path such as "UI Root/UICam/Panel_UIBottom/btn_Gacha", or a unique active object's name. A part "name[n]"
    // is the n-th active one of the same-named siblings (a table's rows: "obj_CoinTable/cellPrefab[2]/btn_Buy").
    public static GameObject FindObject(string path)
    {
        // A path with an index is checked from its end upward against every object in All's order,
        // so the first active match in hierarchy order wins.
        if (path.Contains('[')) return All().FirstOrDefault(g => g.activeInHierarchy && Ends(g.transform, path.Split('/')));
        // GameObject.Find returns active objects only. The fallback below accepts a bare name or a
        // path tail such as "Panel_UIBottom/btn_Gacha" anywhere in the hierarchy, and takes the
        // first match in traversal order.
        var go = GameObject.Find(path);
        if (go != null) return go;
        var found = All().Where(g => g.activeInHierarchy && (g.name == path || PathOf(g).EndsWith("/" + path))).ToList();
        return found.Count >= 1 ? found[0] : null;
    }

    /// <summary>
    /// Matches parts against t and its ancestors, starting from the last part, so only the path's
    /// tail needs to match. For "cellPrefab[2]" the object must be named cellPrefab and have
    /// exactly one earlier sibling of that name that is activeSelf. The count is 1-based, and an
    /// indexed part on a root object never matches.
    /// </summary>
    static bool Ends(Transform t, string[] parts)
    {
        for (int i = parts.Length - 1; i >= 0; i--, t = t.parent)
        {
            string[] p = parts[i].TrimEnd(']').Split('[');
            if (t == null || t.name != p[0]) return false;
            if (p.Length > 1 && (t.parent == null || t.parent.Cast<Transform>().TakeWhile(c => c != t).Count(c => c.name == p[0] && c.gameObject.activeSelf) + 1 != int.Parse(p[1])))
                return false;
        }
        return true;
    }

    static IEnumerable<GameObject> All()
    {
        // Walks every object, active or not, depth first in hierarchy order. Roots are pushed
        // reversed and children last to first, so each one pops in its listed order. Callers
        // filter by activeness.
        var stack = new Stack<Transform>(UnityHost.RootObjects.Select(g => g.transform).Reverse());
        while (stack.Count > 0)
        {
            var t = stack.Pop();
            yield return t.gameObject;
            for (int i = t.childCount - 1; i >= 0; i--) stack.Push(t.GetChild(i));
        }
    }

    static string PathOf(GameObject go)
    {
        string p = go.name;
        for (var t = go.transform.parent; t != null; t = t.parent) p = t.name + "/" + p;
        return p;
    }

    /// <summary>
    /// With an empty path every root is listed. Otherwise only the subtree of the object FindObject
    /// returns is listed, or a one-line message when none is found.
    /// </summary>
    public static string Show(string path)
    {
        var sb = new StringBuilder();
        IEnumerable<GameObject> roots = UnityHost.RootObjects;
        if (path.Length > 0)
        {
            var go = FindObject(path);
            if (go == null) return "no active object: " + path + "\n";
            roots = new[] { go };
        }
        foreach (var r in roots) Show(r.transform, 0, sb);
        return sb.ToString();
    }

    /// <summary>
    /// An inactive object is left out together with its whole subtree. Each line holds two spaces
    /// per depth, the name, then two spaces and the description when there is one. An object at
    /// depth 2 with scale 0.5 and nothing else to report prints "    name  scale=0.5".
    /// </summary>
    static void Show(Transform t, int depth, StringBuilder sb)
    {
        if (!t.gameObject.activeSelf) return;
        string what = NGUIShow.Describe(t.gameObject);
        var sprite = t.GetComponent<tk2dBaseSprite>();
        if (sprite != null && sprite.CurrentSprite != null && !string.IsNullOrEmpty(sprite.CurrentSprite.name)) what += " sprite=" + sprite.CurrentSprite.name;
        var anim = t.GetComponent<tk2dSpriteAnimator>();
        if (anim != null && anim.CurrentClip != null) what += " clip=" + anim.CurrentClip.name;
        var skel = t.GetComponent<Spine.Unity.SkeletonAnimation>();
        var track = skel != null && skel.state != null ? skel.state.GetCurrent(0) : null;
        if (track != null) what += " animation=" + track.Animation.Name;
        var animator = t.GetComponent<Animator>();
        if (animator != null && animator.currentState != null) what += " animator=" + animator.currentState;
        // Only x of the local scale is printed, to at most two decimals.
        if (t.localScale != Vector3.one) what += string.Format(CultureInfo.InvariantCulture, " scale={0:0.##}", t.localScale.x);
        // Trim drops the leading space when Describe returned nothing but a suffix was added.
        what = what.Trim();
        sb.Append(' ', depth * 2).Append(t.name);
        if (what.Length > 0) sb.Append("  ").Append(what);
        sb.Append('\n');
        for (int i = 0; i < t.childCount; i++) Show(t.GetChild(i), depth + 1, sb);
    }
}
