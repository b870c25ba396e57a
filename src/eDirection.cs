/// <summary>
/// Four compass directions plus None, which is zero and so the default.
/// </summary>
public enum eDirection
{
	None,
	North,
	East,
	South,
	West,
}
