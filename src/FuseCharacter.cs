/*
 * Animates the current character beside the level timer, choosing its animation every LateUpdate
 * from the tracked player: crazy first, then worried, then moving, else idle. Player spawn and
 * despawn events set and clear the tracked player; despawn also stops the red pulse and returns to
 * HappyFront.
 */
using UnityEngine;

public class FuseCharacter : MonoBehaviour {

	[SerializeField]
	private AtlasAnimator _animator;
	[SerializeField]
	private SpriteRenderer _renderer;
	[SerializeField]
	private LevelTimer timer;

	private Player player;
	bool DoingGlow = false;

	/// <summary>
	/// Has a side effect: entering the worried state starts the red pulse and leaving it kills the
	/// pulse and restores white. It is not called while the player is crazy, so the pulse keeps its
	/// state then.
	/// </summary>
	bool IsWorried(){
		if(timer == null)
			return false;

		if(timer.GameTimer <= 5 && !timer.IsStable())
		{
			if(!DoingGlow)
			{
				DoingGlow = true;
				GlowRed(null);
			}
			return true;
		}
		if(DoingGlow)
		{
			DoingGlow = false;
			Go.killAllTweensWithTarget(_renderer);
			_renderer.color = Color.white;
		}
		return false;
	}

	void GlowRed(AbstractGoTween tween)
	{
		// GlowRed and GlowWhite start each other on completion, giving an endless 0.8 s red-white
		// cycle that only killing the renderer's tweens stops.
		Go.to(_renderer, 0.4f, new GoTweenConfig().colorProp("color", Color.red, false).setEaseType(GoEaseType.QuadInOut).onComplete(GlowWhite));
	}

	void GlowWhite(AbstractGoTween tween)
	{
		Go.to(_renderer, 0.4f, new GoTweenConfig().colorProp("color", Color.white, false).setEaseType(GoEaseType.QuadInOut).onComplete(GlowRed));
	}

	void OnPlayerDespawn(Player player)
	{
		this.player = null;
		DoingGlow = false;
		Go.killAllTweensWithTarget(_renderer);
		_renderer.color = Color.white;
		_animator.Animation = AtlasAnimation.GetAnimation("HappyFront");
	}


	void OnPlayerSpawned(Player player)
	{
		this.player = player;
	}

	void Awake()
	{
		Player.OnPlayerDespawn += OnPlayerDespawn;
		Player.OnPlayerSpawned += OnPlayerSpawned;
	}

	void OnDestroy()
	{
		Player.OnPlayerDespawn -= OnPlayerDespawn;
		Player.OnPlayerSpawned -= OnPlayerSpawned;
	}

	void OnEnable()
	{
		CharacterManager characterManager = CharacterManager.Instance;
		if(characterManager == null)
			return;

		_animator.Atlas = characterManager.CurrentCharacter.Atlas;
		_animator.Animation = AtlasAnimation.GetAnimation("HappyFront");
		_renderer.flipX = true;
	}

	void LateUpdate()
	{
		if(player == null)
			return;

		string animationToPlay = null;

		if(player.IsCrazy)
		{
			animationToPlay = "CrazyFront";
		}
		else if(IsWorried())
		{
			animationToPlay = "WorryFront";
		}
		else if(player.IsMoving)
		{
			animationToPlay = "FrontMove";
		}
		else
		{
			animationToPlay = "IdleFront";
		}

		_animator.Animation = AtlasAnimation.GetAnimation(animationToPlay);
	}
}
