using System;

/// <summary>
/// One round's numbers. A new instance starts InProgress with everything at zero.
/// </summary>
[Serializable]
public class SessionStats
{
    public int level;
    public bool isBonusLevel;
    public bool ContinueTaken;
    public eSessionState state;
    public float timeLeft;
    public bool UserQuit;
    public bool allTilesPainted;
    public int score;
    public bool wordComplete;
    public string wordCollected;
    public int fruitsCollected;
    public int enemiesKilled;
    public int coinsThiefsKilled;
    public int bitsCollected;
    public int bitCombo;
    public int coinsCollected;
    public int lettersCollected;
    public int powerupsCollected;
}
