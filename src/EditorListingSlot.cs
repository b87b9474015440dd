/*
 * Base for EditorListing rows. It turns Unity drag callbacks and button presses into events that
 * carry the slot, tracks whether a drag is in progress, and toggles the selection and dirty
 * outlines. It keeps a reference back to its listing: AddToListing sets it, and RemoveFromListing
 * clears it after taking the slot out of the listing's list.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

public class EditorListingSlot : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler 
{
    public EventHandler<EditorListingSlot, EventArgs> onDragBegin;
    public EventHandler<EditorListingSlot, EventArgs> onDrag;
    public EventHandler<EditorListingSlot, EventArgs> onDragEnd;
    public EventHandler<EditorListingSlot, EventArgs> onEdit;
    public EventHandler<EditorListingSlot, EventArgs> onPress; 

    [SerializeField]
    GameObject _selectedOutline = null;

    [SerializeField]
    GameObject _dirtiedOutline = null;

    EditorListing _listing = null;
    bool _isDragging = false;

    public EditorListing listing
    {
        get { return _listing; }
    }

    public bool isDragging
    {
        get { return _isDragging; }
    }

    public void AddToListing(EditorListing listing)
    {
        _listing = listing;
    }

    public void RemoveFromListing()
    {
        // Unity's bool conversion on objects also treats a destroyed listing as absent.
        if(!_listing)
            return;

        _listing.RemoveSlot(this);
        _listing = null;
    }

    /// <summary>
    /// Only onPress is cleared on destroy, which drops its references to subscribers.
    /// </summary>
    void OnDestroy()
    {
        onPress = null;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // The flag is set before onDragBegin and cleared before onDragEnd, so handlers already see
        // the new state.
        _isDragging = true;

        if(onDragBegin != null)
            onDragBegin(this, null);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if(onDrag != null)
            onDrag(this, null);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        _isDragging = false;

        if(onDragEnd != null)
            onDragEnd(this, null);
    }

    public void OnEditPress()
    {
        if(onEdit != null)
            onEdit(this, null);
    }

    public void OnPress()
    {
        if(onPress != null)
            onPress(this, null);
    }

    public void Dirty(bool yes)
    {
        _dirtiedOutline.SetActive(yes);
    }

    public void Select(bool yes)
    {
        _selectedOutline.SetActive(yes);
    }

    /// <summary>
    /// Empty here; subclasses override it to refresh their display from stored data, and
    /// EditorListing.ReinitializeAllSlots calls it on every slot.
    /// </summary>
    public virtual void Reinitialize()
    {

    }
}
