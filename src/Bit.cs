using System;
using UnityEngine;

public class Bit : Collectable
{
    public static event Action<Bit> OnBitCollected;

    public enum eColor
    {
        Blue,
        Green,
        Turquoise,
        Pink,
        Red,
        Orange,
        Yellow,
        Purple,
    }

    /// <summary>
    /// Same values as LevelController's bit colours, in eColor order.
    /// </summary>
    private static readonly UnityEngine.Color[] colours =
    {
        new Color32(71, 189, 250, 255),
        new Color32(106, 255, 53, 255),
        new Color32(53, 255, 175, 255),
        new Color32(252, 103, 226, 255),
        new Color32(255, 80, 52, 255),
        new Color32(255, 167, 15, 255),
        new Color32(253, 226, 40, 255),
        new Color32(170, 74, 251, 255),
    };

    private bool collectable;

    public eColor Color { get; set; }

    /// <summary>
    /// Bits go in order: only the current one can be taken, the others ignore the player.
    /// </summary>
    public void SetCollectable(bool value)
    {
        collectable = value;
    }

    protected override void OnCollected()
    {
        if (!collectable)
            return;

        if (OnBitCollected != null)
            OnBitCollected(this);

        base.OnCollected();
    }

    /// <summary>
    /// Sprites are named Bit_Blue and so on; the uncollected art adds the suffix _Grey.
    /// </summary>
    public static void SetBitSprite(tk2dSprite sprite, eColor color, bool uncollected)
    {
        sprite.SetSprite("Bit_" + color + (uncollected ? "_Grey" : string.Empty));
    }

    public static void SetBitParticleSystem(ParticleSystem particles, eColor color)
    {
        var main = particles.main;
        main.startColor = colours[(int)color];
    }
}
