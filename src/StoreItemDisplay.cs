using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One item in a store pack's contents row: its icon and count.
/// </summary>
public class StoreItemDisplay : MonoBehaviour
{
    [SerializeField] private Image _icon;
    [SerializeField] private TextMeshProUGUI _countText;

    public void Initialize(StoreItem storeItem)
    {
        _icon.sprite = storeItem.iconSprite;
        _countText.text = storeItem.countText;
    }
}
