/*
 * Builds one reward slot per daily pack under the container and marks each slot claimed or today
 * from the day index. When claim is pressed, the dialog runs the stored callback and then destroys
 * itself.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class DailyRewardDialog : MonoBehaviour
{
    [SerializeField] private GameObject _dailyRewardSlotPrefab;
    [SerializeField] private GameObject _dailyRewardContainer;
    
    private Action _onClaimPressed;

    private List<DailyRewardSlot> _slots;
    private StorePack _currentPack;

    public void Initialize(DailyRewardData data, int day, Action onClaimPressed)
    {
        _onClaimPressed = onClaimPressed;

        var n = 0;
        foreach (var pack in data.dailyRewards)
        {
            var go = Instantiate<GameObject>(_dailyRewardSlotPrefab);
            var slot = go.GetComponent<DailyRewardSlot>();

            slot.transform.SetParent(_dailyRewardContainer.transform, false);
            
            // day counts the packs already claimed, starting at zero. With day 2, slots 1 and 2
            // show as claimed and slot 3 is tagged as today.
            slot.Initialize(pack, n + 1, n < day, n == day);
            n++;
        }
    }

    public void HandleClaimPressed()
    {
        if (_onClaimPressed != null)
        {
            _onClaimPressed();
        }

        // Destroyed after the callback, so the callback runs while the dialog still exists.
        Destroy(gameObject);
    }
}
