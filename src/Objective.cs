/// <summary>
/// Eight kinds of level goal; an unset field defaults to Word, the zero value.
/// </summary>
public enum Objective
{
    Word,
    Fruits,
    ColourIn,
    Time,
    CatchCoinThief,
    DestroyEnemies,
    CoinCollection,
    Jigsaw,
}
