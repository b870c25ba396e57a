/*
 * Scrolls a row of theme backgrounds so the one for the current theme sits in view, and blends the
 * camera and gradient colour between neighbouring themes as the row moves. OnEnable spawns one
 * background per playable and coming-soon theme, subscribes to level and overworld events, and may
 * snap straight to the last-played theme. The event handlers only pick a new _targetPosition,
 * after a short real-time delay. Update glides the transform toward that target each frame and
 * derives the colour and alpha from how far along the row the transform is. OnDisable destroys the
 * spawned backgrounds and unsubscribes, so enable and disable must stay paired.
 */
using System.Collections;
using UnityEngine;

public class BackgroundController : MonoBehaviour
{
	[SerializeField]
	private Camera _worldCamera;

	[SerializeField]
	private Vector3 _offset;

	[SerializeField]
	private Vector3 _spacing;

	[SerializeField]
	private Vector3 _centreNudge;

	[SerializeField]
	private Renderer _backgroundGradient;

	[SerializeField]
	private float backgroundGradientOffset;

	[SerializeField]
	private float backgroundThemeThreshold = 0.4f;

	[SerializeField]
	private float backgroundAlphaMin = 0.4f;

	[SerializeField]
	private float backgroundAlphaMax = 1f;

	[SerializeField]
	private ThemeCollection _comingSoonThemes;

	private LevelController _levelController;

	private Transform[] _backgrounds;

	private Vector3 _targetPosition;

	private int _indexOffset;

	private Color _backgroundColor;

	private MaterialPropertyBlock _propertyBlock;

	/// <summary>
	/// Subscribed to both OnLevelSpawning and OnLevelSpawned. In arcade mode, anywhere other than
	/// the main menu, the target is left unchanged.
	/// </summary>
	private void OnLevelSpawned()
	{
		if (UserDetails.ARCADEMODE && MenuManager.Instance.MenuState != MenuManager.State.Menu_Main)
		{
			return;
		}
		int themeIndex = _levelController.Themes.IndexOf(_levelController.CurrentTheme);
		// A theme missing from the list (IndexOf gives -1) or with no matching background falls
		// back to the first background.
		if (themeIndex < 0 || themeIndex >= _backgrounds.Length)
		{
			themeIndex = 0;
		}
		Vector3 localPosition = _backgrounds[themeIndex].localPosition;
		localPosition.y = 0f;
		Vector3 position = base.transform.parent.position;
		// Zeroing y keeps vertical placement unchanged. The target cancels the parent's position
		// and the background's own offset, then adds _centreNudge: parent at origin, background at
		// (20,5,0), nudge (1,0,0) gives (-19,0,0).
		Vector3 targetPosition = -position - localPosition + _centreNudge;
		StartCoroutine(DelayedSetTarget(targetPosition));
	}

	private void OnOverworldSpawned()
	{
		StartCoroutine(DelayedSetTarget(Vector3.zero, 0.1f));
	}

	/// <summary>
	/// Waits in unscaled time, so a zero timeScale does not hold the move back; Update does the
	/// actual motion.
	/// </summary>
	private IEnumerator DelayedSetTarget(Vector3 targetPosition, float delay = 0.1f)
	{
		yield return new WaitForSecondsRealtime(delay);
		_targetPosition = targetPosition;
	}

	private void OnDisable()
	{
		if (_backgrounds != null)
		{
			for (int i = 0; i < _backgrounds.Length; i++)
			{
				UnityEngine.Object.Destroy(_backgrounds[i].gameObject);
			}
			_backgrounds = null;
		}
		_worldCamera.backgroundColor = _levelController.Themes[0].BackgroundColor;
		LevelController.OnLevelSpawning -= OnLevelSpawned;
		LevelController.OnLevelSpawned -= OnLevelSpawned;
		Overworld.OnOverworldSpawned -= OnOverworldSpawned;
	}

	private void OnEnable()
	{
		_levelController = LevelController.Instance;
		_propertyBlock = new MaterialPropertyBlock();
		ThemeCollection themes = _levelController.Themes;
		_indexOffset = 0;
		// Playable themes come first, then coming-soon themes, so index i maps to themes[i] or to
		// _comingSoonThemes[i - themes.Count].
		_backgrounds = new Transform[themes.Count + _comingSoonThemes.Count];
		for (int i = 0; i < _backgrounds.Length; i++)
		{
			Theme theme = ((i < themes.Count) ? themes[i] : _comingSoonThemes[i - themes.Count]);
			Transform background = (_backgrounds[i] = UnityEngine.Object.Instantiate(theme.BackgroundPrefab, base.transform, false).transform);
			// Backgrounds step along _spacing: the third one sits at _offset + 2 * _spacing.
			background.localPosition = _offset + _spacing * i;
		}
		LevelController.OnLevelSpawning += OnLevelSpawned;
		LevelController.OnLevelSpawned += OnLevelSpawned;
		Overworld.OnOverworldSpawned += OnOverworldSpawned;
		if (!(MenuManager.Instance == null) && MenuManager.Instance.MenuState != MenuManager.State.Overworld)
		{
			Details playerdetails = UserDetails.playerdetails;
			// A negative LastLevelPlayed falls back to HighestLevel.
			int level = ((playerdetails.LastLevelPlayed < 0) ? playerdetails.HighestLevel : playerdetails.LastLevelPlayed);
			// One background per ten levels, wrapping around: level 37 with five backgrounds gives
			// 3, level 57 gives 0.
			int backgroundIndex = level / 10 % _backgrounds.Length;
			Vector3 localPosition = _backgrounds[backgroundIndex].localPosition;
			localPosition.y = 0f;
			Vector3 position = base.transform.parent.position;
			_targetPosition = -position - localPosition + _centreNudge;
			// Snaps here instead of gliding, so the menu opens already on the right background.
			base.transform.localPosition = _targetPosition;
		}
	}

	private void Update()
	{
		// Covers a fixed share of the remaining gap each frame, then snaps once the squared
		// distance drops below 0.001, about 0.03 units.
		base.transform.localPosition = Vector3.Lerp(base.transform.localPosition, _targetPosition, Time.unscaledDeltaTime * 10f);
		if (Vector3.SqrMagnitude(_targetPosition - base.transform.localPosition) < 0.001f)
		{
			base.transform.localPosition = _targetPosition;
		}
		float spacing = _spacing.magnitude;
		float distance = base.transform.position.magnitude;
		// Counts how many spacings the world position lies from the origin: spacing 10, offset 0,
		// distance 25 gives step 2.5, so from 2, to 3, fraction 0.5.
		float step = (distance - backgroundGradientOffset) / spacing;
		int fromIndex = Mathf.Max(0, Mathf.FloorToInt(step));
		int toIndex = Mathf.Max(0, Mathf.CeilToInt(step));
		float blendStart = 1f - backgroundThemeThreshold;
		float fraction = step % 1f;
		float t = 0f;
		// Colour blends only in the last backgroundThemeThreshold of each step: with 0.4,
		// blendStart is 0.6 and a fraction of 0.8 gives t 0.5.
		if (fraction > blendStart)
		{
			t = (fraction - blendStart) / backgroundThemeThreshold;
		}
		float a = backgroundAlphaMax;
		// Alpha falls from max to min across 0..blendStart, then rises back to max by 1: fraction
		// 0.3 with the defaults gives 0.7.
		a = ((!(fraction < blendStart)) ? Mathf.LerpUnclamped(backgroundAlphaMin, backgroundAlphaMax, (fraction - blendStart) / backgroundThemeThreshold) : Mathf.LerpUnclamped(backgroundAlphaMax, backgroundAlphaMin, fraction / blendStart));
		ThemeCollection themes = _levelController.Themes;
		Theme fromTheme = ((fromIndex < themes.Count) ? themes[fromIndex] : _comingSoonThemes[fromIndex - themes.Count]);
		Theme toTheme = ((toIndex < themes.Count) ? themes[toIndex] : _comingSoonThemes[toIndex - themes.Count]);
		Color backgroundColor = Color.LerpUnclamped(fromTheme.BackgroundColor, toTheme.BackgroundColor, t);
		backgroundColor.a = a;
		// Eased at five times unscaled frame time, then the same colour goes to the camera and to
		// the gradient through the "_Color" property block.
		_backgroundColor = Color.Lerp(_backgroundColor, backgroundColor, Time.unscaledDeltaTime * 5f);
		_worldCamera.backgroundColor = _backgroundColor;
		_propertyBlock.SetColor("_Color", _backgroundColor);
		_backgroundGradient.SetPropertyBlock(_propertyBlock);
	}
}
