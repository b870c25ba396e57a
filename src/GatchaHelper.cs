/*
 * Picks a prize from the serialized list by weighted random choice.
 */
using UnityEngine;

public class GatchaHelper : MonoBehaviour
{
    [SerializeField]
    Prize[] prizes;

    public Prize GetPrize()
    {
        float totalWeight = 0;
        for (int i = 0; i < prizes.Length; i++)
            totalWeight += prizes[i].weight;

        // Walks the cumulative weights until the target falls inside a prize's share: weights 1
        // and 3 give a total of 4, and a target of 2.5 passes 1 and stops at 4, picking the second
        // prize.
        float target = Random.Range(0f, totalWeight);
        float current = 0;

        for (int i = 0; i < prizes.Length; i++) {
            current += prizes[i].weight;
            if (target <= current )
                return prizes[i];
        }
        // Reached when no prize is picked, as with an empty list, where the total and target are 0
        // and the loop never runs.
        throw new System.ArithmeticException( string.Format( "GatchaHelper.GetPrize: could not find a prize with with weights; current = {0}, weight = {1}, totalWeight = {2}", current, target, totalWeight ) );
    }

    public enum ePrizeType
    {
        None,
        Character,
        Coin,
        Detonator,
    }

    [System.Serializable]
    public struct Prize
    {
        public ePrizeType type;
        public int amount;
        public float weight;

        /// <summary>
        /// Its weight is left at 0.
        /// </summary>
        public static Prize None { get { return new Prize { type = ePrizeType.None, amount = 0 }; } }
    }
}
