/*
 * Enlarges a thumbnail on hover by doubling its scale and moving it under LevelSlot.thumbnailCache
 * while keeping its world position. On exit it returns to the parent it had on enter, with unit
 * scale, zero size delta and zero anchored position.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class LevelSlotThumbnail : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler 
{
    Transform _parentContainer;

    public void OnPointerEnter(PointerEventData eventData)
    {
        // The parent is remembered on each enter so that exit can put the thumbnail back.
        _parentContainer = transform.parent;

        transform.localScale = Vector3.one * 2f;
        transform.SetParent(LevelSlot.thumbnailCache, true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        transform.SetParent(_parentContainer, false);
        transform.localScale = Vector3.one;
        GetComponent<RectTransform>().sizeDelta = Vector2.zero;
        GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
    }
}
