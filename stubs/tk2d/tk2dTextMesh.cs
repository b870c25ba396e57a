// Stand-in for 2D Toolkit's tk2dTextMesh: a data holder for text and colour.
using UnityEngine;

public class tk2dTextMesh : MonoBehaviour
{
	string _text = "";
	Color _color = Color.white;

	public string text { get { return _text; } set { _text = value ?? ""; } }
	public Color color { get { return _color; } set { _color = value; } }
}
