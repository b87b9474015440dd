using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The packs bought from inside a level (extra moves when out of moves, and each powerup), loaded
/// from JSON content through StoreSettings:
/// {"_noMovesPurchase":StorePack,"_destroyerPurchase":...,"_swapperPurchase":...,"_upgraderPurchase":...}.
/// </summary>
public class PurchaseHooksData : ScriptableObject, IEnumerable<StorePack>
{
    [SerializeField] private StorePack _noMovesPurchase;
    [SerializeField] private StorePack _destroyerPurchase;
    [SerializeField] private StorePack _swapperPurchase;
    [SerializeField] private StorePack _upgraderPurchase;

    public StorePack noMovesPurchase => _noMovesPurchase;
    public StorePack destroyerPurchase => _destroyerPurchase;
    public StorePack swapperPurchase => _swapperPurchase;
    public StorePack upgraderPurchase => _upgraderPurchase;

    public IEnumerator<StorePack> GetEnumerator()
    {
        yield return _noMovesPurchase;
        yield return _destroyerPurchase;
        yield return _swapperPurchase;
        yield return _upgraderPurchase;
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
