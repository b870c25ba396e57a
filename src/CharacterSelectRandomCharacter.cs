/*
 * On each enable, shows the "front4" atlas sprite of a character picked by Random() from those
 * passing the CharacterSelectIcon check.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class CharacterSelectRandomCharacter : MonoBehaviour
{
	private void OnEnable()
	{
		var spriteRenderer = GetComponent<SpriteRenderer>();
		var characters = Array.FindAll(CharacterManager.Instance.Characters, character => character.CharacterSelectIcon);
		spriteRenderer.sprite = characters.Random().Atlas.GetSprite("front4");
	}

}
