/// <summary>
/// InProgress comes first so a fresh SessionStats is neither a win nor a loss.
/// </summary>
public enum eSessionState
{
    InProgress,
    Victory,
    Failure,
}
