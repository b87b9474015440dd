/*
 * An editor list of slots that accepts drag-and-drop. Slots are created from a prefab or inserted
 * at an index, and the order of _slots is kept matching the sibling order under the slot
 * container. On a drop, the dragged object is checked against the whitelist predicates. If it
 * passes, onDrop is raised with the slot and an insertion index worked out from the pointer
 * height. The listing does not move the slot itself; onDrop listeners do that. While a slot is
 * dragged, ShowDropIndicator places a preview object at the same index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SoltaVex.Core;

/// <summary>
/// Carries a dropped slot together with the list index it should be inserted at.
/// </summary>
public class EditorSlotChangeArgs : EventArgs
{
    public EditorSlotChangeArgs(EditorListingSlot slot, int dropIndex)
    {
        this.slot = slot;
        this.dropIndex = dropIndex;
    }

    public EditorListingSlot slot { get; private set; }
    public int dropIndex { get; private set; }
}

public class EditorListing : MonoBehaviour, IDropHandler 
{
    public EventHandler<EditorListing, EditorSlotChangeArgs> onDrop;
    public EventHandler<EditorListing, EventArgs> onRemove;

    [Header("Scene References")]
    [SerializeField]
    Text _headerText = null;

    [SerializeField]
    GameObject _listingContainer = null;

    [SerializeField]
    Transform _slotContainer = null;

    [SerializeField]
    GameObject _slotPrefab = null;

    [SerializeField]
    GameObject _dropPreviewPrefab = null;

    [SerializeField]
    Scrollbar _scrollbar = null;

    /// <summary>
    /// A drop passes if any predicate returns true, so an empty set rejects every drop.
    /// </summary>
    public HashSet<Func<GameObject, bool>> dropWhitelist = new HashSet<Func<GameObject, bool>>();

    List<EditorListingSlot> _slots = new List<EditorListingSlot>();

    GameObject _dropPreviewIndicator = null;

    public GameObject slotPrefab 
    { 
        get { return _slotPrefab; }
        // Setting a new prefab destroys every existing slot first, so slots from different prefabs
        // never mix.
        set
        {
            Clear();
            _slotPrefab = value;
        }

    }
    public void AddSlot<T>(Action<T> Initializer) where T : EditorListingSlot
    {
        GameObject slot = Instantiate(_slotPrefab);
        slot.transform.SetParent(_slotContainer, false);
        // Placing it at sibling index Count keeps its visual position equal to its position in
        // _slots.
        slot.transform.SetSiblingIndex(_slots.Count);

        T slotElement = slot.GetComponent<T>();
        slotElement.AddToListing(this);

        Initializer(slotElement);

        _slots.Add(slotElement);
    }

    /// <summary>
    /// atIndex must be between 0 and Count, or List.Insert throws.
    /// </summary>
    public void AddSlot(EditorListingSlot slot, int atIndex)
    {
        slot.transform.SetParent(_slotContainer, false);
        slot.transform.SetSiblingIndex(atIndex);

        _slots.Insert(atIndex, slot);

        slot.AddToListing(this);
    }

    public void Clear()
    {
        foreach(var slot in _slots)
        {
            DestroyImmediate(slot.gameObject);
        }
        // A fresh list replaces the old one after every slot object is destroyed.
        _slots = new List<EditorListingSlot>();

        _scrollbar.ResetToTop();
    }

    /// <summary>
    /// Hidden slots stay in _slots, so GetSlot, enumeration and CalculateDropIndex still see them.
    /// </summary>
    public void FilterSlots(Predicate<EditorListingSlot> whitelist)
    {
        foreach(var slot in _slots)
        {
            slot.gameObject.SetActive(whitelist(slot));
        }

        _scrollbar.ResetToTop();
    }

    public EditorListingSlot GetSlot(Predicate<EditorListingSlot> predicate)
    {
        return _slots.FirstOrDefault((slot) => predicate(slot));
    }

    public IEnumerator GetEnumerator()
    {
        foreach(EditorListingSlot slot in _slots)
            yield return slot;
    }

    public void ReinitializeAllSlots()
    {
        foreach(var slot in _slots)
        {
            slot.Reinitialize();
        }
    }

    /// <summary>
    /// This only unlinks the slot from the list; its GameObject is neither destroyed nor
    /// reparented.
    /// </summary>
    public void RemoveSlot(EditorListingSlot slot)
    {
        _slots.Remove(slot);
    }

    public void Show(bool yes)
    {
        _listingContainer.SetActive(yes);
    }

    /// <summary>
    /// Counts slots from the start whose world y is at or above Y and stops at the first one below
    /// it, which relies on slots running top to bottom. Example: slots at y 3, 2, 1 with Y = 1.5
    /// give index 2. Above all slots gives 0; below all gives Count.
    /// </summary>
    int CalculateDropIndex(float Y)
    {
        int index = 0;
        foreach(EditorListingSlot slot in _slots)
        {
            if(Y > slot.transform.position.y)
                break;
            else
                index++;
        }

        return index;
    }

    bool DropAllowedByWhitelist(GameObject droppedSlot)
    {
        foreach(Func<GameObject, bool> whitelist in dropWhitelist)
        {
            if(whitelist(droppedSlot))
                return true;
        }
        return false;
    }

    public void OnDrop(PointerEventData eventData)
    {
        // The indicator is removed before the whitelist check, so it disappears even when a drop
        // is rejected.
        RemoveDropIndicator();

        if(DropAllowedByWhitelist(eventData.pointerDrag) && onDrop != null)
        {
            Vector3 worldMousePosition = 
                Camera.main.ScreenToWorldPoint(eventData.position);

            onDrop(this, 
                   new EditorSlotChangeArgs(eventData.pointerDrag.GetComponent<EditorListingSlot>(), 
                                            CalculateDropIndex(worldMousePosition.y)));
        }
    }

    public void OnRemovePressed()
    {
        if(onRemove != null)
            onRemove(this, null);
    }

    public void RemoveDropIndicator()
    {
        if(_dropPreviewIndicator != null)
            DestroyImmediate(_dropPreviewIndicator);
    }

    public void ShowDropIndicator(EditorListingSlot slot, Vector2 screenPos)
    {
        // When the mouse is outside this listing's screen rect, nothing changes, and any existing
        // indicator stays where it was.
        if(!GetComponent<RectTransform>().GetScreenRect(Camera.main).Contains(Input.mousePosition))
            return;

        if(!DropAllowedByWhitelist(slot.gameObject))
            return;

        Vector3 worldMousePosition = 
            Camera.main.ScreenToWorldPoint(screenPos);

        int dropIndex = CalculateDropIndex(worldMousePosition.y);

        // A single indicator is created on first use, then only moved on later drag updates.
        if(_dropPreviewIndicator == null)
        {
            _dropPreviewIndicator = Instantiate(_dropPreviewPrefab);
            _dropPreviewIndicator.transform.SetParent(_slotContainer, false);
        }

        _dropPreviewIndicator.transform.SetSiblingIndex(dropIndex);
    }
}
