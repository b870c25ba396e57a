// Stand-in for 2D Toolkit's sprite animation (tk2dSpriteAnimator, tk2dSpriteAnimation, tk2dSpriteAnimationClip): clips of sprite names played at their fps.
using System;
using UnityEngine;

[Serializable]
public class tk2dSpriteAnimationClip
{
	public enum WrapMode { Loop, Once }

	public string name;
	public string[] frames = new string[0];
	public float fps = 30f;
	public WrapMode wrapMode = WrapMode.Loop;
}

[Serializable]
public class tk2dSpriteAnimation
{
	public tk2dSpriteAnimationClip[] clips = new tk2dSpriteAnimationClip[0];
}

public class tk2dSpriteAnimator : MonoBehaviour
{
	public tk2dSpriteAnimation Library = new tk2dSpriteAnimation();
	public int DefaultClipId;

	float _time;
	public tk2dSpriteAnimationClip CurrentClip { get; private set; }
	public bool Playing { get; private set; }
	public tk2dBaseSprite Sprite => GetComponent<tk2dBaseSprite>();

	public tk2dSpriteAnimationClip GetClipByName(string name) => Array.Find(Library.clips, c => c.name == name);

	public void Play() => Play(CurrentClip ?? (DefaultClipId >= 0 && DefaultClipId < Library.clips.Length ? Library.clips[DefaultClipId] : null));

	public void Play(string name) => Play(GetClipByName(name));

	public void Play(tk2dSpriteAnimationClip clip)
	{
		if (clip == null || (clip == CurrentClip && Playing)) return;
		CurrentClip = clip;
		Playing = true;
		_time = 0f;
		ShowFrame(0);
	}

	public void Stop() => Playing = false;

	void Update()
	{
		if (!Playing || CurrentClip.frames.Length == 0) return;
		_time += Time.deltaTime;
		int frame = (int)(_time * CurrentClip.fps), n = CurrentClip.frames.Length;
		if (CurrentClip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Loop) frame %= n;
		else if (frame >= n) { frame = n - 1; Playing = false; }
		ShowFrame(frame);
	}

	void ShowFrame(int frame)
	{
		var sprite = Sprite;
		if (sprite != null && frame < CurrentClip.frames.Length) sprite.SetSprite(CurrentClip.frames[frame]);
	}
}
