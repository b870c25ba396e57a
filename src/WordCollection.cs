/*
 * An asset holding a word list. Words returns a copy, so callers cannot change the stored array.
 * GetWordWithLetters picks among the words of exactly the given length.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "words-collection.asset", menuName = "priviRel/Word Collection")]
public class WordCollection : ScriptableObject
{
	[SerializeField] private string[] words;

	public string[] Words{ get { return words.Clone() as string[]; } }

	public string GetWordWithLetters(int letters)
	{
		// Zero returns null without searching; a length with no matching word also gives null.
		if (letters == 0)
		{
			return null;
		}

		string[] results = Array.FindAll(words, word => word.Length == letters);

		return results.Length == 0 ? null : results.Random();
	}
}
