/*
 * Fills one daily reward slot with a localized day title and the icon and count of the pack's
 * first store item. It also switches the claimed and unclaimed visuals and the today tag.
 */
using Prime31.ZestKit;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DailyRewardSlot : MonoBehaviour
{
    [SerializeField] private GameObject _backgroundClaimed;
    [SerializeField] private GameObject _backgroundUnclaimed;
    [SerializeField] private GameObject _todayTag;
    [SerializeField] private TextMeshProUGUI _title;
    [SerializeField] private Image _icon;
    [SerializeField] private GameObject _checkmark;
    [SerializeField] private TextMeshProUGUI _amount;

    public void Initialize(StorePack pack, int day, bool claimed, bool today)
    {
        _title.text = Main.instance.localizationSettings.dailyRewardLocalizationSettings.dailyRewardDayX.FormatLocalized(day);
        // Shows only the first store item of the pack, so a pack needs at least one item.
        _icon.sprite = pack.storeItems[0].iconSprite;
        _amount.text = pack.storeItems[0].countText;
        // The claimed and unclaimed backgrounds are exclusive; exactly one of them is active.
        _backgroundClaimed.SetActive(claimed);
        _backgroundUnclaimed.SetActive(!claimed);
        _checkmark.SetActive(claimed);
        _todayTag.SetActive(today);
    }
}
