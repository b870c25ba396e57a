/*
 * On each enable, gives the animator the current character's atlas and the HappyFront animation,
 * skipping this when CharacterManager has no instance; ChangeToScreamAnim switches to CrazyFront.
 */
using UnityEngine;

public class MenuCharacter : MonoBehaviour
{
    [SerializeField] private AtlasAnimator _animator;

    public void ChangeToScreamAnim()
    {
        _animator.Animation = AtlasAnimation.GetAnimation("CrazyFront");
    }

    private void OnEnable()
    {
        CharacterManager characterManager = CharacterManager.Instance;
        if (characterManager == null)
        {
            return;
        }

        _animator.Atlas = characterManager.CurrentCharacter.Atlas;
        _animator.Animation = AtlasAnimation.GetAnimation("HappyFront");
    }
}
