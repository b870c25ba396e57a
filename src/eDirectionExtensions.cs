/// <summary>
/// Extension methods on eDirection: Reverse maps each of the four cardinal directions to its
/// opposite, and IsOpposite tests whether two directions form such a pair.
/// </summary>
public static class eDirectionExtensions
{
	public static eDirection Reverse(this eDirection direction)
	{
		switch(direction)
		{
			case eDirection.North:
				return eDirection.South;
			case eDirection.East:
				return eDirection.West;
			case eDirection.South:
				return eDirection.North;
			case eDirection.West:
				return eDirection.East;
		}
		// Any other value, such as None, maps to None.
		return eDirection.None;
	}
		
	public static bool IsOpposite(this eDirection direction, eDirection other)
	{
		if(direction == eDirection.North && other == eDirection.South)
			return true;
		if(direction == eDirection.East && other == eDirection.West)
			return true;
		if(direction == eDirection.South && other == eDirection.North)
			return true;
		if(direction == eDirection.West && other == eDirection.East)
			return true;

		// None, equal directions and perpendicular pairs all give false.
		return false;
	}
}
