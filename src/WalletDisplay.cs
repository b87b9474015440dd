using TMPro;
using UnityEngine;

/// <summary>
/// HUD counter of the player's premium currency; rewards of premium currency fly to
/// premiumCollectionTarget.
/// </summary>
public class WalletDisplay : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _premiumText;
    [SerializeField] private Transform _premiumCollectionTarget;

    public Transform premiumCollectionTarget => _premiumCollectionTarget;

    private void Update()
    {
        // Deferred amounts are left out, so the count rises as each reward lands.
        _premiumText.text = Inventory.instance.GetCurrency(CurrencyType.Premium).total.ToString();
    }
}
