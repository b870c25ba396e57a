using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A named run of sprite names from a character atlas. The named animations are data
/// (assets/animations.json) that the host hands to Load at start-up.
/// </summary>
[Serializable]
public class AtlasAnimation
{
    public string name;
    public string[] frames;
    public float fps;
    public bool loop;

    [Serializable]
    private class AnimationList
    {
        public AtlasAnimation[] animations;
    }

    private static readonly Dictionary<string, AtlasAnimation> animations = new Dictionary<string, AtlasAnimation>();

    /// <summary>
    /// Reads {"animations": [...]} with JsonUtility; a later entry replaces one of the same name.
    /// </summary>
    public static void Load(string json)
    {
        foreach (AtlasAnimation animation in JsonUtility.FromJson<AnimationList>(json).animations)
        {
            animations[animation.name] = animation;
        }
    }

    /// <summary>
    /// The same instance every call, or null for an unknown name.
    /// </summary>
    public static AtlasAnimation GetAnimation(string name)
    {
        AtlasAnimation animation;
        animations.TryGetValue(name, out animation);
        return animation;
    }
}
