// Stand-in for GoKit's tweens (AbstractGoTween, GoTween, GoTweenChain): property tweens set by reflection, and chains of them.
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class AbstractGoTween
{
	Action<AbstractGoTween> _onComplete;

	public void setOnCompleteHandler(Action<AbstractGoTween> onComplete) => _onComplete = onComplete;
	public void destroy() => Go.removeTween(this);
	internal void complete() => _onComplete?.Invoke(this);
	internal abstract bool update(float deltaTime);
	internal abstract bool containsTarget(object target);
	internal abstract bool targetGone { get; }
}

/// <summary>
/// Plays once and only forward here; GoKit tweens can also loop, pause and reverse.
/// </summary>
public class GoTween : AbstractGoTween
{
	readonly object _target;
	readonly GoTweenConfig _config;
	internal readonly float duration;
	internal float elapsed;
	bool _didInit;

	public GoTween(object target, float duration, GoTweenConfig config)
	{
		_target = target;
		this.duration = duration;
		_config = config;
		setOnCompleteHandler(config.onCompleteHandler);
	}

	internal float totalDuration => _config.delay + duration;

	internal override bool update(float deltaTime)
	{
		elapsed += deltaTime;
		return apply();
	}

	internal bool apply()
	{
		if (!_didInit)
		{
			_didInit = true;
			foreach (var p in _config.properties) p.init(_target);
		}
		if (elapsed < _config.delay) return false;
		float t = duration <= 0f ? 1f : Math.Min(1f, (elapsed - _config.delay) / duration);
		foreach (var p in _config.properties) p.set(_target, t >= 1f ? 1f : GoEase.ease(_config.easeType, t), t >= 1f);
		return t >= 1f;
	}

	internal override bool containsTarget(object target) => Equals(_target, target);
	internal override bool targetGone => _target is UnityEngine.Object o && o == null;
}

public class GoTweenChain : AbstractGoTween
{
	readonly List<GoTween> _tweens = new List<GoTween>();
	readonly List<float> _lengths = new List<float>();
	bool _playing;
	float _time, _start;
	int _index;

	public GoTweenChain append(GoTween tween)
	{
		Go.removeTween(tween);
		_tweens.Add(tween);
		_lengths.Add(tween.totalDuration);
		return this;
	}

	public GoTweenChain appendDelay(float delay)
	{
		_tweens.Add(null);
		_lengths.Add(delay);
		return this;
	}

	public void play()
	{
		_playing = true;
		Go.addTween(this);
	}

	internal override bool update(float deltaTime)
	{
		if (!_playing) return false;
		_time += deltaTime;
		for (; _index < _tweens.Count; _index++)
		{
			var tween = _tweens[_index];
			float end = _start + _lengths[_index];
			if (tween != null)
			{
				tween.elapsed = Math.Min(_time, end) - _start;
				tween.apply();
			}
			if (_time < end) return false;
			_start = end;
			tween?.complete();
		}
		return true;
	}

	internal override bool containsTarget(object target) => _tweens.Exists(t => t != null && t.containsTarget(target));
	internal override bool targetGone => _tweens.Exists(t => t != null && t.targetGone);
}
