using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An item that can be bought in the store to gain a move set.
/// </summary>
[Serializable]
public class MoveSetItem : StoreItem
{
    /// <summary>
    /// Number of extra-move units that Give adds. It is never shown in the store, because countText
    /// is blank.
    /// </summary>
    [SerializeField] private int _number;

    /// <summary>
    /// The number of move sets in this item.
    /// </summary>
    public int number
    {
        get
        {
            return _number;
        }
    }

    /// <summary>
    /// The store icon for this type of item.
    /// </summary>
    public override Sprite iconSprite { get { return UISettings.instance.GetSpriteForCurrency(CurrencyType.ExtraMoves); } }

    /// <summary>
    /// The number of this type of item. Move sets don't display a count, so this is blank.
    /// </summary>
    public override string countText { get { return string.Empty; } }

    /// <summary>
    /// Give the inventory item contents to the player.
    /// </summary>
    /// <param name="deferred">True if this should be given only once the player starts a level.</param>
    public override void Give(bool deferred = false)
    {
        // With deferred set, the currency holds the amount until ProcessAllDeferred runs.
        Inventory.instance.GetCurrency(CurrencyType.ExtraMoves).Adjust(_number, deferred);
    }

    /// <summary>
    /// Gives any deferred gifts when play starts.
    /// </summary>
    protected override void ProcessDeferredGift()
    {
        // Releases every deferred extra-moves amount held by the currency, not only the amount
        // this item added.
        Inventory.instance.GetCurrency(CurrencyType.ExtraMoves).ProcessAllDeferred();
    }

}
