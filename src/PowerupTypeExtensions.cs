/*
 * Maps each powerup type (Destroy, Swap, Upgrade) to its localized noun and verb, its currency and
 * its unlock progress event, and marks Upgrade alone as flipped. Any other value falls back
 * instead of throwing: the text lookups return the system's general error title, and the enum
 * mappings return their Error values.
 */
using UnityEngine;
using SoltaVex.Services.Localization;

public static class PowerupTypeExtensions
{
    /// <summary>
    /// Both text lookups read Main.instance's localization settings at call time, so Main must
    /// already exist when they are called.
    /// </summary>
    public static LocalizableString AsLocalizedNoun(this PowerupType type)
    {
        switch (type)
        {
            case PowerupType.Destroy:
                return Main.instance.localizationSettings.gameLocalizationSettings.destroyer;
            case PowerupType.Swap:
                return Main.instance.localizationSettings.gameLocalizationSettings.swapper;
            case PowerupType.Upgrade:
                return Main.instance.localizationSettings.gameLocalizationSettings.upgrader;
        }

        // A type not matched by the switch falls through to this general error text.
        return Main.instance.localizationSettings.systemLocalizationSettings.generalErrorTitle;
    }

    public static LocalizableString AsLocalizedVerb(this PowerupType type)
    {
        switch (type)
        {
            case PowerupType.Destroy:
                return Main.instance.localizationSettings.gameLocalizationSettings.destroy;
            case PowerupType.Swap:
                return Main.instance.localizationSettings.gameLocalizationSettings.swap;
            case PowerupType.Upgrade:
                return Main.instance.localizationSettings.gameLocalizationSettings.upgrade;
        }

        return Main.instance.localizationSettings.systemLocalizationSettings.generalErrorTitle;
    }

    public static bool IsFlipped(this PowerupType type)
    {
        if(type == PowerupType.Upgrade)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Each powerup maps to the currency of the same name, and ToProgressEvent below maps it to the
    /// matching Unlock_ event in the same way.
    /// </summary>
    public static CurrencyType ToCurrency(this PowerupType type)
    {
        switch(type)
        {
            case PowerupType.Swap:
                return CurrencyType.Swap;
            case PowerupType.Destroy:
                return CurrencyType.Destroy;
            case PowerupType.Upgrade:
                return CurrencyType.Upgrade;
            default:
                return CurrencyType.Error;
        }
    }

    public static ProgressEvent ToProgressEvent(this PowerupType type)
    {
        switch (type)
        {
            case PowerupType.Swap:
                return ProgressEvent.Unlock_Swap;
            case PowerupType.Destroy:
                return ProgressEvent.Unlock_Destroy;
            case PowerupType.Upgrade:
                return ProgressEvent.Unlock_Upgrade;
            default:
                return ProgressEvent.Error;
        }
    }

}
