using System;
using UnityEngine;

/// <summary>
/// An item that can be bought in the store to gain premium currency.
/// </summary>
[Serializable]
public class PremiumCurrencyItem : StoreItem
{
    [SerializeField] private int _number;

    /// <summary>
    /// The store icon for this type of item.
    /// </summary>
    public override Sprite iconSprite { get { return Main.instance.storeSettings.premiumCurrencyIcon; } }

    /// <summary>
    /// The amount of premium currency in this item.
    /// </summary>
    public override string countText { get { return _number.ToString(); } }

    /// <summary>
    /// Give the inventory item contents to the player.
    /// </summary>
    /// <param name="deferred">True if this is held back until ShowFeedback has shown it.</param>
    public override void Give(bool deferred = false)
    {
        Inventory.instance.GetCurrency(CurrencyType.Premium).Adjust(_number, deferred);
    }

    /// <summary>
    /// Gives what Give(true) held back.
    /// </summary>
    protected override void ProcessDeferredGift()
    {
        Inventory.instance.GetCurrency(CurrencyType.Premium).ProcessAllDeferred();
    }
}
