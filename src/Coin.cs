using System;

public class Coin : Collectable
{
    public static event Action<Coin> OnCoinCollected;

    /// <summary>
    /// Credits a coin as collected without the player touching it; a killed CoinThief hands its
    /// stolen coins back this way.
    /// </summary>
    public static void FireCollectionEvent(Coin coin)
    {
        if (OnCoinCollected != null)
            OnCoinCollected(coin);
    }

    protected override void OnCollected()
    {
        FireCollectionEvent(this);
        base.OnCollected();
    }
}
