// Stand-in for GoKit's GoTweenConfig, GoEaseType and GoShakeType: which properties a tween moves, its delay, easing and onComplete.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Only thirteen ease types here; GoKit's enum also has others, such as the elastic and exponential
/// ones.
/// </summary>
public enum GoEaseType { Linear, QuadIn, QuadOut, QuadInOut, CubicOut, QuintInOut, SineIn, SineOut, SineInOut, CircInOut, BackIn, BackOut, BounceOut }

public enum GoShakeType { Position }

public class GoTweenConfig
{
	internal readonly List<GoTweenProperty> properties = new List<GoTweenProperty>();
	internal float delay;
	internal GoEaseType easeType = GoEaseType.Linear;
	internal Action<AbstractGoTween> onCompleteHandler;

	GoTweenConfig add(string name, object end, bool isRelative, Vector3 shake = default(Vector3))
	{
		properties.Add(new GoTweenProperty(name, end, isRelative, shake));
		return this;
	}

	public GoTweenConfig position(Vector3 endValue, bool isRelative = false) => add("position", endValue, isRelative);
	public GoTweenConfig localPosition(Vector3 endValue, bool isRelative = false) => add("localPosition", endValue, isRelative);
	public GoTweenConfig eulerAngles(Vector3 endValue, bool isRelative = false) => add("eulerAngles", endValue, isRelative);
	public GoTweenConfig scale(Vector3 endValue, bool isRelative = false) => add("localScale", endValue, isRelative);
	public GoTweenConfig scale(float endValue, bool isRelative = false) => scale(new Vector3(endValue, endValue, endValue), isRelative);
	public GoTweenConfig colorProp(string propertyName, Color endValue, bool isRelative = false) => add(propertyName, endValue, isRelative);
	/// <summary>
	/// shakeType is ignored here, so the shake always moves position; GoKit's shake can also move
	/// scale or rotation.
	/// </summary>
	public GoTweenConfig shake(Vector3 shakeMagnitude, GoShakeType shakeType = GoShakeType.Position) => add("position", null, false, shakeMagnitude);

	public GoTweenConfig setDelay(float seconds) { delay = seconds; return this; }
	public GoTweenConfig setEaseType(GoEaseType type) { easeType = type; return this; }
	public GoTweenConfig onComplete(Action<AbstractGoTween> handler) { onCompleteHandler = handler; return this; }
}

class GoTweenProperty
{
	readonly string _name;
	readonly bool _relative;
	readonly Vector3 _shake;
	object _start, _end;

	public GoTweenProperty(string name, object end, bool relative, Vector3 shake)
	{
		_name = name; _end = end; _relative = relative; _shake = shake;
	}

	public void init(object target)
	{
		_start = access(target, null);
		if (_end == null) _end = _start;
		else if (_relative) _end = lerp(_start, _end, 1f, true);
	}

	public void set(object target, float e, bool done)
	{
		if (_start == null) return;
		object value = done ? _end : lerp(_start, _end, e, false);
		if (!done && _end is Vector3 && _shake != Vector3.zero)
		{
			float k = 1f - e;
			value = (Vector3)_start + new Vector3(UnityEngine.Random.Range(-_shake.x, _shake.x), UnityEngine.Random.Range(-_shake.y, _shake.y), UnityEngine.Random.Range(-_shake.z, _shake.z)) * k;
		}
		access(target, value);
	}

	object access(object target, object value)
	{
		const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
		var type = target.GetType();
		var prop = type.GetProperty(_name, flags);
		if (prop != null) { if (value == null) return prop.GetValue(target); prop.SetValue(target, value); return null; }
		var field = type.GetField(_name, flags);
		if (field == null) throw new MissingMemberException(type.Name, _name);
		if (value == null) return field.GetValue(target);
		field.SetValue(target, value);
		return null;
	}

	static object lerp(object a, object b, float t, bool add)
	{
		if (a is Vector3 v)
		{
			var w = (Vector3)b;
			return add ? v + w : new Vector3(v.x + (w.x - v.x) * t, v.y + (w.y - v.y) * t, v.z + (w.z - v.z) * t);
		}
		Color c = (Color)a, d = (Color)b;
		return add ? new Color(c.r + d.r, c.g + d.g, c.b + d.b, c.a + d.a)
			: new Color(c.r + (d.r - c.r) * t, c.g + (d.g - c.g) * t, c.b + (d.b - c.b) * t, c.a + (d.a - c.a) * t);
	}
}

static class GoEase
{
	public static float ease(GoEaseType type, float t)
	{
		const float s = 1.70158f;
		switch (type)
		{
			case GoEaseType.QuadIn: return t * t;
			case GoEaseType.QuadOut: return -t * (t - 2f);
			case GoEaseType.QuadInOut: return t < 0.5f ? 2f * t * t : -2f * t * t + 4f * t - 1f;
			case GoEaseType.CubicOut: t -= 1f; return t * t * t + 1f;
			case GoEaseType.QuintInOut: t *= 2f; if (t < 1f) return 0.5f * t * t * t * t * t; t -= 2f; return 0.5f * (t * t * t * t * t + 2f);
			case GoEaseType.SineIn: return 1f - (float)Math.Cos(t * Math.PI / 2);
			case GoEaseType.SineOut: return (float)Math.Sin(t * Math.PI / 2);
			case GoEaseType.SineInOut: return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
			case GoEaseType.CircInOut: t *= 2f; if (t < 1f) return -0.5f * ((float)Math.Sqrt(1f - t * t) - 1f); t -= 2f; return 0.5f * ((float)Math.Sqrt(1f - t * t) + 1f);
			case GoEaseType.BackIn: return t * t * ((s + 1f) * t - s);
			case GoEaseType.BackOut: t -= 1f; return t * t * ((s + 1f) * t + s) + 1f;
			case GoEaseType.BounceOut:
				if (t < 1f / 2.75f) return 7.5625f * t * t;
				if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
				if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
				t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
			default: return t;
		}
	}
}
