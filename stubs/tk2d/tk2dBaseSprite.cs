// Stand-in for 2D Toolkit's sprites (tk2dBaseSprite, tk2dSprite, tk2dSlicedSprite, tk2dSpriteDefinition): data holders.
using UnityEngine;

/// <summary>
/// Any name is accepted; 2D Toolkit looks it up in the collection.
/// </summary>
public class tk2dSpriteDefinition
{
	public string name;
}

public class tk2dBaseSprite : MonoBehaviour
{
	Color _color = Color.white;
	tk2dSpriteDefinition _sprite = new tk2dSpriteDefinition { name = "" };

	public Color color { get { return _color; } set { _color = value; } }
	public tk2dSpriteDefinition CurrentSprite => _sprite;
	public bool FlipX { get; set; }
	public int SortingOrder { get; set; }

	public void SetSprite(string spriteName)
	{
		_sprite = new tk2dSpriteDefinition { name = spriteName };
	}
}

public class tk2dSprite : tk2dBaseSprite { }

public class tk2dSlicedSprite : tk2dBaseSprite { }
