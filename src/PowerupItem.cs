using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An item that can be bought in the store to gain some type of powerup.
/// </summary>
[Serializable]
public class PowerupItem : StoreItem
{
    /// <summary>
    /// Give casts this value directly to CurrencyType, so each PowerupType value must equal the
    /// matching CurrencyType value.
    /// </summary>
    [SerializeField] private PowerupType _powerupType;
    /// <summary>
    /// Shown as "x" plus the count, for example 3 shows "x3".
    /// </summary>
    [SerializeField] private int _number;

    /// <summary>
    /// The type of Powerup that this item gives.
    /// </summary>
    public PowerupType powerupType
    {
        get
        {
            return _powerupType;
        }
    }

    /// <summary>
    /// The number of powerups in this item.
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
    public override Sprite iconSprite
    {
        get
        {
            switch (_powerupType)
            {
                case PowerupType.Swap:
                    return Main.instance.storeSettings.swapItemIcon;
                case PowerupType.Upgrade:
                    return Main.instance.storeSettings.upgradeItemIcon;
                case PowerupType.Destroy:
                    return Main.instance.storeSettings.destroyItemIcon;
                default:
                    break;
            }
            // Powerup types without a listed icon return null, so callers must handle a missing
            // sprite.
            return null;
        }
    }

    /// <summary>
    /// The count in this type of item.
    /// </summary>
    public override string countText { get { return string.Format("x{0}", _number); } }

    /// <summary>
    /// Give the inventory item contents to the player.
    /// </summary>
    /// <param name="deferred">True if this should be given only once the player starts a level.</param>
    public override void Give(bool deferred = false)
    {
        Inventory.instance.GetCurrency((CurrencyType)_powerupType).Adjust(_number, deferred);
    }

    /// <summary>
    /// Gives any deferred gifts when play starts.
    /// </summary>
    protected override void ProcessDeferredGift()
    {
        // Releases all deferred amounts of this currency, including amounts from other items of
        // the same powerup type.
        Inventory.instance.GetCurrency((CurrencyType)_powerupType).ProcessAllDeferred();
    }
}
