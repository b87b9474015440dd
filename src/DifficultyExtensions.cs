/*
 * Extension helpers on Difficulty: stepping to the next level, clamped so Hard stays Hard, and
 * mapping each level to its completion reward currency.
 */
using UnityEngine;

public static class DifficultyExtensions
{
    public static Difficulty Next (this Difficulty self)
    {
        // Adds one to the underlying value and clamps it to the None..Hard range, so Next of Hard
        // returns Hard.
        return (Difficulty)Mathf.Clamp ((int)self + 1, (int)Difficulty.None, (int)Difficulty.Hard);
    }

    public static CurrencyType GetCompletionCurrency (this Difficulty self)
    {
        switch (self) {
            case Difficulty.Easy:
                return CurrencyType.EasyCompletion;

            case Difficulty.Medium:
                return CurrencyType.MediumCompletion;

            case Difficulty.Hard:
                return CurrencyType.HardCompletion;

            default:
                // Any other level, None included, yields CurrencyType.Error.
                return CurrencyType.Error;
        }
    }
}
