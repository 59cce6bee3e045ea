/*
 * Keeps the children of effectRoot as named presets and spawns copies of them. effectRoot must be
 * set before setupEffectPresets, which keys each child by its name. Lookups return null for
 * unknown names, and after cleanUp they throw because the table is null.
 */
using System.Collections.Generic;
using UnityEngine;

public class EffectHelper
{
    public static Transform effectRoot;
    static Dictionary<string, GameObject> effectPresets;

    public static void setupEffectPresets()
    {
        effectPresets = new Dictionary<string, GameObject>();
        foreach (Transform eff in effectRoot)
        {
            // Dictionary.Add throws if two children share a name.
            effectPresets.Add(eff.name, eff.gameObject);
        }
    }

    public static void cleanUp()
    {
        effectPresets = null;
    }

    public static GameObject instantiateEffect(string effectName)
    {
        GameObject effPrefab = null;
        bool success = effectPresets.TryGetValue(effectName, out effPrefab);
        if (success == false)
            return null;

        return instantiateEffect(effPrefab, effPrefab.transform.position);
    }

    public static GameObject instantiateEffect(string effectName, Vector3 initPos)
    {
        GameObject effPrefab = null;
        bool success = effectPresets.TryGetValue(effectName, out effPrefab);
        if (success == false)
            return null;

        return instantiateEffect(effPrefab, initPos);
    }

    /// <summary>
    /// Spawns the copy under effectRoot with no rotation and activates it. Its particle system and
    /// children are started if they are not already playing.
    /// </summary>
    static GameObject instantiateEffect(GameObject prefab, Vector3 initPos)
    {
        GameObject inst = Object.Instantiate(prefab, initPos, Quaternion.identity, effectRoot);
        inst.SetActive(true);
        var par = inst.GetComponent<ParticleSystem>();
        if (par != null && par.isPlaying == false)
        {
            par.Play(true);
        }
        return inst;
    }

    /// <summary>
    /// Returns the preset itself, not a copy, after activating it.
    /// </summary>
    public static GameObject getEffectPreset(string effectName)
    {
        GameObject effPrefab = null;
        bool success = effectPresets.TryGetValue(effectName, out effPrefab);
        if (success == false)
            return null;

        effPrefab.SetActive(true);

        return effPrefab;
    }
}
