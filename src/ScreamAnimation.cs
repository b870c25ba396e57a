/*
 * Plays the scream animation on every listed character whose own active flag is set; each entry
 * needs a MenuCharacter component.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScreamAnimation : MonoBehaviour {

    public List<GameObject> Characters = new List<GameObject>();

    public void TriggerScreamAnim()
    {
        for(int i = 0; i < Characters.Count; i++)
        {
            if(Characters[i].activeSelf)
            {
                Characters[i].GetComponent<MenuCharacter>().ChangeToScreamAnim();
            }
        }
    }
}
