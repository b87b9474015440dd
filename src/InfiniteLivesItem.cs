using System;
using UnityEngine;

/// <summary>
/// An item that can be bought in the store to gain infinite lives for a period of time.
/// </summary>
[Serializable]
public class InfiniteLivesItem : StoreItem
{
    /// <summary>
    /// Stored in minutes, but countText shows whole hours by integer division: 90 becomes "1H" and
    /// 30 becomes "0H". Give uses the full minute value, and the deferred path hands out ticks held
    /// by the life currency.
    /// </summary>
    [SerializeField] private int _durationMinutes;

    /// <summary>
    /// The store icon for this type of item.
    /// </summary>
    public override Sprite iconSprite { get { return Main.instance.storeSettings.infLifeIcon; } }

    /// <summary>
    /// The duration of infinite lives in this item, in hours.
    /// </summary>
    public override string countText { get { return string.Format("{0}H", _durationMinutes / 60); } }

    /// <summary>
    /// Give the inventory item contents to the player.
    /// </summary>
    /// <param name="deferred">True if this should be given only once the player starts a level.</param>
    public override void Give(bool deferred = false)
    {
        (Inventory.instance.GetCurrency(CurrencyType.Lives) as LifeCurrency).GiveInfiniteLives(TimeSpan.FromMinutes(_durationMinutes), deferred);
    }

    /// <summary>
    /// Gives any deferred gifts when play starts.
    /// </summary>
    protected override void ProcessDeferredGift()
    {
        (Inventory.instance.GetCurrency(CurrencyType.Lives) as LifeCurrency).ProcessDeferredInfiniteLivesTicks();
    }
}
