/*
 * Wraps the assigned animator's Play call in a public method.
 */
using UnityEngine;

public class tk2dAnimatorPlayer : MonoBehaviour
{
	[SerializeField]
	private tk2dSpriteAnimator animator;

	public void PlayAnimation()
	{
		animator.Play();
	}
}
