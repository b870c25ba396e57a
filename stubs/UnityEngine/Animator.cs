// Stand-in for UnityEngine.Animator, RuntimeAnimatorController, AnimationClip and AnimationEvent (Unity engine): keeps the parameters it is given; a trigger plays the controller's clip of that name, sending the clip's events at their times.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        internal static readonly List<Animator> playing = new List<Animator>();
        [NonSerialized] readonly Dictionary<string, bool> parameters = new Dictionary<string, bool>();
        AnimationClip clip;
        float time;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        /// <summary>
        /// A trigger here plays the controller clip with that name; Unity's Animator fires
        /// state-machine transitions instead.
        /// </summary>
        public void SetTrigger(string name)
        {
            parameters[name] = true;
            var next = runtimeAnimatorController == null ? null : Array.Find(runtimeAnimatorController.animationClips, c => c.name == name);
            if (next == null) return;
            parameters[name] = false;
            clip = next;
            time = 0f;
            if (!playing.Contains(this)) playing.Add(this);
        }
        public void ResetTrigger(string name) => parameters[name] = false;
        /// <summary>
        /// Bools are only stored here and never change what plays.
        /// </summary>
        public void SetBool(string name, bool value) => parameters[name] = value;

        // Runs after Update, as Unity's animation step does; an inactive animator waits.
        internal static void Advance(float dt)
        {
            foreach (var a in playing.ToArray())
            {
                if (a.destroyed) { playing.Remove(a); continue; }
                if (!a.isActiveAndEnabled) continue;
                float from = a.time;
                a.time += dt;
                var current = a.clip;
                foreach (var e in current.events)
                {
                    float t = Mathf.Min(e.time, current.length);
                    if (t >= from && (t < a.time || a.time >= current.length)) a.go.SendMessage(e.functionName);
                }
                // Every clip here plays once and stops; Unity clips can loop.
                if (a.clip == current && a.time >= current.length) playing.Remove(a);
            }
        }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public class AnimationClip : Object
    {
        public float length { get; set; }
        public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
    }

    public class AnimationEvent
    {
        public string functionName { get; set; }
        public float time { get; set; }
    }
}
