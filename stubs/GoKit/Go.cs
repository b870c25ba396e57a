// Stand-in for GoKit's Go: the tween manager, a hidden MonoBehaviour that advances every tween each frame.
using System.Collections.Generic;
using UnityEngine;

public class Go : MonoBehaviour
{
	static Go _instance;
	static readonly List<AbstractGoTween> _tweens = new List<AbstractGoTween>();

	public static GoTween to(object target, float duration, GoTweenConfig config)
	{
		var tween = new GoTween(target, duration, config);
		addTween(tween);
		return tween;
	}

	public static void addTween(AbstractGoTween tween)
	{
		if (_instance == null)
		{
			_instance = new GameObject("GoKit").AddComponent<Go>();
			DontDestroyOnLoad(_instance.gameObject);
		}
		if (!_tweens.Contains(tween)) _tweens.Add(tween);
	}

	public static bool removeTween(AbstractGoTween tween) => _tweens.Remove(tween);

	public static void killAllTweensWithTarget(object target)
	{
		foreach (var tween in _tweens.ToArray())
			if (tween.containsTarget(target)) tween.destroy();
	}

	void Update()
	{
		// Every tween steps on scaled deltaTime here, so it freezes at timeScale zero; GoKit also
		// has timescale-independent update types.
		float dt = Time.deltaTime;
		foreach (var tween in _tweens.ToArray())
		{
			if (!_tweens.Contains(tween)) continue;
			if (tween.targetGone) { _tweens.Remove(tween); continue; }
			if (!tween.update(dt)) continue;
			_tweens.Remove(tween);
			tween.complete();
		}
	}
}
