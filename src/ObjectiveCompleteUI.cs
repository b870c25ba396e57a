/*
 * Watches gameplay events and, outside arcade mode and bonus levels, checks the current level's
 * objectives, showing a sliding banner for each one newly met. Every collectable, kill, painted
 * tile or round end triggers a full check. An objective already marked in the saved star bitmask,
 * or in this level's completion flags, is skipped. Banners appear one at a time: the panel slides
 * in from the left, waits, then slides out to the right, and descriptions arriving meanwhile wait
 * in the queue. The eState field drives that cycle, and the flags reset whenever a level spawns.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectiveCompleteUI : MonoBehaviour
{
    #region Constants

    /// <summary>
    /// Horizontal offset of the panel when hidden: it starts at x = -32, rests at 0 and leaves to x
    /// = +32.
    /// </summary>
    private const float _tweenDistance = 32;

	#endregion

	#region Events

	public static event System.Action OnObjectiveCompleted;

	#endregion

	#region Types

	public enum eState
	{
		Hidden,
		Animating,
		Shown
	}

	#endregion

	#region Fields/Properties

	[SerializeField]
	private Transform _panel;

	[SerializeField]
	private float _tweenTime = 1;

	[SerializeField]
	private tk2dTextMesh _text;

	[SerializeField]
	private AudioClip _audioClip;
	
	private Timer.Handle _delay = new Timer.Handle();

	private eState _state;

	private Queue<string> _queue = new Queue<string>();

	private ObjectiveData[] objectiveData = new ObjectiveData[3];

	/// <summary>
	/// Set for an objective when its banner fires, so later events in the same level do not
	/// announce it again; UpdateLevelObjectives clears these flags.
	/// </summary>
	private bool[] objectivesCompleted = new bool[3];

    #endregion

    #region MonoBehaviour

    private void Awake()
	{
		_panel.localPosition = Vector3.left * _tweenDistance;

		Collectable.OnCollectableCollected += OnCollectableCollected;
        Enemy.OnEnemyKilled += OnEnemyKilled;
        GameManager.OnRoundEnd += OnRoundEnd;
        LevelController.OnTilePainted += OnTilePainted; 
		LevelController.OnLevelSpawned += UpdateLevelObjectives;
	}

	private void OnDestroy()
	{
		Collectable.OnCollectableCollected -= OnCollectableCollected;
	    Enemy.OnEnemyKilled -= OnEnemyKilled;
        GameManager.OnRoundEnd -= OnRoundEnd;
		LevelController.OnTilePainted -= OnTilePainted;
		LevelController.OnLevelSpawned -= UpdateLevelObjectives;
    }

	#endregion

	#region Methods

	private void UpdateLevelObjectives()
	{
		objectiveData = LevelController.Instance.CurrentLevel.Objectives;
		for (int i = 0; i < objectivesCompleted.Length; i++)
		{
			objectivesCompleted[i] = false;
		}
	}

    private void OnCollectableCollected(Collectable c)
    {
        CheckForCompletedObjectives();
    }

    private void OnEnemyKilled(Enemy e)
    {
        CheckForCompletedObjectives();
    }

    private void OnRoundEnd()
    {
        CheckForCompletedObjectives();
    }

    private void OnTilePainted()
    {
        CheckForCompletedObjectives();
    }

	private void CheckForCompletedObjectives()
	{
		if (UserDetails.ARCADEMODE || GameManager.Instance.IsBonusLevel)
		{
			return;
		}

		Level level = LevelController.Instance.CurrentLevel;
		SessionStats sessionStats = GameManager.Instance.GetCurrentSessionStats();		
		
		for (int i = 0; i < objectiveData.Length; i++)
		{
			bool complete = objectivesCompleted[i];
			// Bit i of the saved levelStars value marks objective i as already earned; for example
			// a value of 5 (binary 101) skips objectives 0 and 2.
			int shift = 1 << i;
			if ((shift & UserDetails.playerdetails.levelStars[sessionStats.level]) == shift)
			{
				complete = true;
			}

			if (complete)
			{
				continue;
			}

			if (objectiveData[i].IsComplete(level, sessionStats))
			{
				ObjectiveCompleted(objectiveData[i].GetDescription(level));
				objectivesCompleted[i] = true;

				if (OnObjectiveCompleted != null)
				{
					OnObjectiveCompleted();
				}

				MusicManager.Instance.PlayUISound(_audioClip);
			}
		}
	}

	private void ObjectiveCompleted(string description)
	{
		switch (_state)
		{
			case eState.Hidden:
				_state = eState.Animating;
				_panel.gameObject.SetActive(true);
				_text.text = description;
				_panel.localPosition = Vector3.left * _tweenDistance;
				Go.killAllTweensWithTarget(_panel);
				Go.to(_panel, _tweenTime, new GoTweenConfig().localPosition(Vector3.zero).setEaseType(GoEaseType.QuadInOut).onComplete(OnShowComplete));
				break;
			case eState.Animating:
				_queue.Enqueue(description);
				break;
			case eState.Shown:

				// A banner already resting on screen is cut short: its pending hide timer is
				// cancelled and it slides out now, and OnHideComplete then shows the queued
				// description.
				if (_delay != null)
				{
					_delay.Cancel();
				}

				_queue.Enqueue(description);
				OnDelayComplete();
				break;
		}		
	}

	private void OnShowComplete(AbstractGoTween tween)
	{
		_state = eState.Shown;
		// Holds the banner for 1 second when more descriptions are waiting, otherwise 2 seconds;
		// the handle lets ObjectiveCompleted cancel the wait.
		Timer.In(_queue.Count > 0 ? 1 : 2, OnDelayComplete, _delay);			
	}

	private void OnDelayComplete()
	{
		_state = eState.Animating;
		Go.killAllTweensWithTarget(_panel);
		Go.to(_panel, _tweenTime, new GoTweenConfig().localPosition(Vector3.right * _tweenDistance).setEaseType(GoEaseType.QuadInOut).onComplete(OnHideComplete));
	}

	private void OnHideComplete(AbstractGoTween tween)
	{
		_state = eState.Hidden;

		if (_queue.Count > 0)
		{
			ObjectiveCompleted(_queue.Dequeue());
		}
	}

	#endregion
}
