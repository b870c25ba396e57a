// Stand-in for Stan's Assets Ultimate Mobile UM_ShareUtility: logs what would be shared.
using UnityEngine;

public static class UM_ShareUtility
{
	public static void ShareMedia(string caption, string message, Texture2D texture)
	{
		Debug.Log("[Share] ShareMedia " + caption + ": " + message + (texture != null ? " (with image)" : ""));
	}
}
