/*
 * Zooms the background camera in when gameplay becomes active and out when the overworld opens,
 * animating its orthographic size between _maxOrtho and _minOrtho. Start sets the wide size and
 * subscribes to menu state changes; OnDestroy removes that handler. States other than these two
 * are ignored.
 */
using System.Collections;
using UnityEngine;

public class LevelCameraTransition : MonoBehaviour
{
	[SerializeField]
	private Camera _backgroundCamera;

	[SerializeField]
	private float _maxOrtho = 9.7f;

	[SerializeField]
	private float _minOrtho = 5f;

	private System.Action<MenuManager.State> _onMenuStateChanged;

	private void Start()
	{
		_backgroundCamera.orthographicSize = _maxOrtho;
		// The anonymous handler is kept so OnDestroy can unsubscribe it.
		MenuManager.OnMenuStateChanged += _onMenuStateChanged = delegate(MenuManager.State state)
		{
			switch (state)
			{
			case MenuManager.State.InGame_Active:
				TryTransitionIn();
				break;
			case MenuManager.State.Overworld:
				TryTransitionOut();
				break;
			}
		};
	}

	private void OnDestroy()
	{
		MenuManager.OnMenuStateChanged -= _onMenuStateChanged;
	}

	private void TryTransitionIn()
	{
		StartCoroutine(TransitionCamera(_maxOrtho, _minOrtho, 0.5f));
	}

	private void TryTransitionOut()
	{
		StartCoroutine(TransitionCamera(_minOrtho, _maxOrtho, 0.25f));
	}

	private IEnumerator TransitionCamera(float start, float end, float transition)
	{
		// Skips the animation when the camera already sits at the end size, so a repeated state
		// event does not replay it.
		if (!(Mathf.Abs(end - _backgroundCamera.orthographicSize) < Mathf.Epsilon))
		{
			// Waits one frame before animating.
			yield return null;
			float time = 0f;
			while (time < transition)
			{
				// Uses scaled time, so a zero timeScale stalls the transition.
				time += Time.deltaTime;
				float t = Mathf.Clamp01(time / transition);
				_backgroundCamera.orthographicSize = Mathf.Lerp(start, end, t);
				yield return null;
			}
			// Sets the exact end size, since the last lerp step can fall short.
			_backgroundCamera.orthographicSize = end;
		}
	}
}
