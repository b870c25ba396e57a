/*
 * Defines a collectable fruit whose type picks its sprite. Its collection is announced through a
 * static event before the base collection runs.
 */
using System;
using UnityEngine;

public class Fruit : Collectable
{
    public static event Action<Fruit> OnFruitCollected;

    public enum eFruitType
    {
        Cherry,
        Apple,
        Banana,
        Strawberry,
        Kiwi,
        Orange,
        Lemon,
        Pear,
    }

    private eFruitType _fruitType;

    public eFruitType FruitType
    {
        get { return _fruitType; }
        set
        {
            // The assignment inside the call stores the new type first, then shows its full-colour
            // sprite on the icon.
            SetFruitSprite(icon.GetComponent<tk2dSprite>(), _fruitType = value, false);
        }
    }

    protected override void OnCollected()
    {
        // Listeners hear of the fruit before the base collection handling runs.
        if (OnFruitCollected != null)
        {
            OnFruitCollected(this);
        }
        base.OnCollected();
    }

    /// <summary>
    /// Static so it can be given any tk2d sprite; an unrecognised type logs an error and leaves the
    /// sprite unchanged.
    /// </summary>
    public static void SetFruitSprite(tk2dSprite sprite, eFruitType fruitType, bool greyScale)
    {
        string spriteName;
        switch (fruitType)
        {
            case eFruitType.Apple:
                spriteName = "Fruit_apple";
                break;

            case eFruitType.Banana:
                spriteName = "Fruit_banana";
                break;

            case eFruitType.Cherry:
                spriteName = "Fruit_cherry";
                break;

            case eFruitType.Kiwi:
                spriteName = "Fruit_kiwi";
                break;

            case eFruitType.Lemon:
                spriteName = "Fruit_lemon";
                break;

            case eFruitType.Orange:
                spriteName = "Fruit_orange";
                break;

            case eFruitType.Pear:
                spriteName = "Fruit_pear";
                break;

            case eFruitType.Strawberry:
                spriteName = "Fruit_strawberry";
                break;

            default:
                Debug.LogError("Incorrect Fruit Type");
                return;
        }

        if (greyScale)
        {
            // Greyscale appends a suffix, so Banana becomes "Fruit_banana_greyscale".
            spriteName += "_greyscale";
        }

        sprite.SetSprite(spriteName);
    }
}
