/*
 * Represents one cell of a nine-column editor grid, with an item reference, a list of mechanics
 * that AddMechanic keeps free of repeated types, and a list of regions kept unique by index.
 * Pointer and drag input from the Unity event system is forwarded as events that carry this space
 * as sender. AddMechanic decides which mechanics may coexist, removing the item or conflicting
 * mechanics first, and each add or remove ends with DataChange. The detail label follows mechanics
 * added through AddMechanic's last branch by subscribing to their onDetailChange.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A <see cref="EditorBoardSpace"/> is one slot in the block-based grid that can be traversed by items and mechanics.
/// </summary>
public class EditorBoardSpace : LevelEditorComponent, IDragHandler, IDropHandler, IEndDragHandler, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
	public EventHandler<EditorBoardSpace, System.EventArgs> onLeftMouseDown;
	public EventHandler<EditorBoardSpace, System.EventArgs> onLeftMouseUp;
	public EventHandler<EditorBoardSpace, System.EventArgs> onMiddleMouseDown;
	public EventHandler<EditorBoardSpace, System.EventArgs> onMiddleMouseUp;
	public EventHandler<EditorBoardSpace, System.EventArgs> onRightMouseDown;
	public EventHandler<EditorBoardSpace, System.EventArgs> onRightMouseUp;
	public EventHandler<EditorBoardSpace, System.EventArgs> onMouseEnter;
	public EventHandler<EditorBoardSpace, System.EventArgs> onMouseExit;
	/// <summary>
	/// Raised with the newly added mechanic, with the existing one when AddMechanic meets a
	/// duplicate type, and by SelectMechanicType.
	/// </summary>
	public EventHandler<EditorBoardSpace, MechanicEventArgs> onMechanicSelected;
	/// <summary>
	/// OnDrop raises it with the dragged-from space as argument; OnEndDrag raises it on the dragged
	/// space with null arguments, so handlers receive both forms.
	/// </summary>
	public EventHandler<EditorBoardSpace, SpaceEventArgs> onDropReceived;

	[SerializeField]
	private Image 				_spaceImage;
	[SerializeField]
	private Transform           _itemContainer;
	[SerializeField]
	private Transform           _mechContainerBG;
	[SerializeField]
	private Transform           _mechContainerFG;
	[SerializeField]
	private TMPro.TextMeshPro   _mechDetailText;
	[SerializeField]
	private Transform			_regionContainer;
	[SerializeField]
	private GameObject			_blackoutOverlay;

	[SerializeField, ReadOnly]
	private BoardPosition       _pos;

	private EditorBoardItem			  _item;
	private List<EditorBoardMechanic> _mechanics    = new List<EditorBoardMechanic>();
	private List<EditorBoardRegion>	  _regions      = new List<EditorBoardRegion>();

	public BoardPosition		pos         { get { return _pos; } }
	public EditorBoardItem			item        { get { return _item; } }
	public List<EditorBoardMechanic> mechanics	{ get { return _mechanics; } }

	#region Public Methods

	public void Initialize(int spaceIndex)
	{
		// Row-major index into nine columns: index 13 gives BoardPosition(4, 1), and index 9 gives
		// (0, 1).
		_pos = new BoardPosition(spaceIndex % 9, spaceIndex / 9);
	}

	/// <summary>
	/// Destroy all children items/mechanics
	/// </summary>
	public void Reset()
	{
		RemoveItem();
		RemoveAllMechanics();
		RemoveAllRegions();
		Blackout(false);
	}

	public void AddItem(EditorBoardItem item)
	{
		_item = item;
		// SetParent with false keeps the item's local layout inside the container rather than its
		// world position.
		_item.transform.SetParent(_itemContainer, false);

		// An item placed where a gem-requiring mechanic already sits is outlined at once;
		// AddMechanic does the same when the mechanic arrives after the item.
		if (_mechanics.Any(m => m.type.RequiresGems())) _item.Outline();

		DataChange();
	}

	public bool AddMechanic(EditorBoardMechanic mech)
	{
		// Space can't have more than one of same mechanic type
		EditorBoardMechanic sameMech = _mechanics.FirstOrDefault(m => m.type == mech.type);
		// A duplicate type is not added; the existing mechanic is selected instead and false is
		// returned.
		if (sameMech != null)
		{
			if (this.onMechanicSelected != null) this.onMechanicSelected(this, new MechanicEventArgs(sameMech));
			return false;
		}

		// Can't add other mechanics to a spacer mech space
		if (_mechanics.Any(m => m.type == MechanicType.Spacer)) return false;

		// When adding a spacer mech
		if (mech.type == MechanicType.Spacer)
		{
			// A spacer clears the space entirely and dims the cell to quarter opacity;
			// RemoveMechanic restores white when the spacer goes.
			RemoveItem();
			RemoveAllMechanics();

			_spaceImage.color = new Color(1, 1, 1, 0.25f);
		}

		// when adding a blocker mech, remove item
		else if (mech.type == MechanicType.Blocker)
		{
			// A blocker cannot share the space with an item, gem-requiring mechanics or a
			// clearable, so those are removed first; mechanics of other types stay.
			RemoveItem();
			RemoveGemBasedMechanics();
			RemoveMechanicType(MechanicType.Clearable);
			mech.transform.SetParent(_mechContainerBG, false);
			if (onMechanicSelected != null) onMechanicSelected(this, new MechanicEventArgs(mech));
		}

		// when adding a breakable mechanic, set container to be foreground mechanics
		else if (mech.type == MechanicType.Breakable)
		{
			mech.transform.SetParent(_mechContainerFG, false);
			if (this.onMechanicSelected != null) this.onMechanicSelected(this, new MechanicEventArgs(mech));
		}
		else if (mech.type == MechanicType.Clearable)
		{
			mech.transform.SetParent(_mechContainerBG, false);
			// Sibling index 0 puts the clearable first in the background container, so in UI draw
			// order it renders beneath the other background mechanics.
			mech.transform.SetSiblingIndex(0);
			if (this.onMechanicSelected != null) this.onMechanicSelected(this, new MechanicEventArgs(mech));
		}

		// mechanics that require gems, remove old gem mechanics
		else
		{
			mech.transform.SetParent(_mechContainerBG, false);
			if (mech.type.RequiresGems())
			{
				// Runs before the new mechanic joins _mechanics, so only previously placed gem
				// mechanics are removed.
				RemoveGemBasedMechanics();
				if (_item != null) _item.Outline();
			}

			// Writes the new mechanic's detail to the label immediately, then subscribes so later
			// SetDetail calls keep it current; RemoveMechanic unsubscribes.
			MechanicDetailChanged(mech, null);
			mech.onDetailChange += this.MechanicDetailChanged;

			if (this.onMechanicSelected != null) this.onMechanicSelected(this, new MechanicEventArgs(mech));
		}

		// Registration comes after all the removals above, so none of them can remove the new
		// mechanic.
		mech.AddToSpace(this);
		_mechanics.Add(mech);

		DataChange();
		return true;
	}

	public bool AddRegion(EditorBoardRegion region)
	{
		// A second region with an index already present is rejected and left unparented.
		EditorBoardRegion sameRegion = _regions.FirstOrDefault(r => r.index == region.index);
		if (sameRegion != null) return false;

		region.transform.SetParent(_regionContainer, false);
		_regions.Add(region);
		return true;
	}

	public void Blackout(bool yes)
	{
		_blackoutOverlay.SetActive(yes);
	}

	public bool CanPlaceItemHere()
	{
		foreach (EditorBoardMechanic mech in _mechanics)
		{
			// Items cannot go on spacer or blocker spaces; any other mechanic allows one.
			if (mech.type == MechanicType.Spacer || mech.type == MechanicType.Blocker) return false;
		}
		return true;
	}

	public bool HasRegion(int index)
	{
		return (_regions.FirstOrDefault(r => r.index == index) != null);
	}

	#endregion

	#region Private Methods

	private void MechanicDetailChanged(EditorBoardMechanic mechanic, System.EventArgs e)
	{
		_mechDetailText.text = mechanic.detail.ToString();
		DataChange();
	}

	#endregion

	#region Public Callbacks

	public void OnPointerDown(PointerEventData eventData)
	{
		if (eventData.button == PointerEventData.InputButton.Left && this.onLeftMouseDown != null) this.onLeftMouseDown(this, null);
		if (eventData.button == PointerEventData.InputButton.Right && this.onRightMouseDown != null) this.onRightMouseDown(this, null);
		if (eventData.button == PointerEventData.InputButton.Middle && this.onMiddleMouseDown != null) this.onMiddleMouseDown(this, null);
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		if (this.onMouseEnter != null) this.onMouseEnter(this, null);
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		if (this.onMouseExit != null) this.onMouseExit(this, null);
	}

	/// <summary>
	/// Implementing IDragHandler lets the event system treat this space as the drag source
	/// (pointerDrag), which OnDrop and OnEndDrag depend on.
	/// </summary>
	public void OnDrag(PointerEventData eventData)
	{

	}

	public void OnDrop(PointerEventData eventData)
	{
		// pointerDrag is the object being dragged; a drop from anything without an
		// EditorBoardSpace raises no event.
		EditorBoardSpace fromSpace = eventData.pointerDrag.GetComponent<EditorBoardSpace>();

		if (fromSpace != null)
		{
			if (this.onDropReceived != null) this.onDropReceived(this, new SpaceEventArgs(fromSpace));
		}

	}

	public void OnEndDrag(PointerEventData eventData)
	{
		// Raised on the space where the drag began, with null arguments, once the pointer is
		// released, whether or not it landed on another space.
		if (this.onDropReceived != null) this.onDropReceived(this, null);
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		if (eventData.button == PointerEventData.InputButton.Left && this.onLeftMouseUp != null) this.onLeftMouseUp(this, null);
		if (eventData.button == PointerEventData.InputButton.Right && this.onRightMouseUp != null) this.onRightMouseUp(this, null);
		if (eventData.button == PointerEventData.InputButton.Middle && this.onMiddleMouseUp != null) this.onMiddleMouseUp(this, null);
	}

	private void RemoveMechanic(EditorBoardMechanic mechanic)
	{
		// Undoes the quarter-opacity tint applied when the spacer was added.
		if (mechanic.type == MechanicType.Spacer)
		{
			_spaceImage.color = Color.white;
		}

		// Removing a handler that was never added has no effect, so this works for mechanics from
		// any AddMechanic branch.
		mechanic.onDetailChange -= this.MechanicDetailChanged;

		_mechanics.Remove(mechanic);
		// DestroyImmediate removes the object at once rather than at the end of the frame.
		DestroyImmediate(mechanic.gameObject);
		DataChange();

		// Once no gem-requiring mechanic remains, the detail label is cleared and the item's
		// outline is reverted.
		if (!_mechanics.Any(m => m.type.RequiresGems()))
		{
			_mechDetailText.text = string.Empty;
			if (_item != null) _item.Revert();
		}
	}

	public void RemoveAllMechanics()
	{
		// Iterates backward because RemoveMechanic removes each entry from _mechanics during the
		// loop.
		for (int i = _mechanics.Count - 1; i >= 0; i--)
		{
			EditorBoardMechanic mech = _mechanics[i];
			RemoveMechanic(mech);
		}
		_mechanics.Clear();
		DataChange();
	}

	public void RemoveGemBasedMechanics()
	{
		// Backward for the same reason as RemoveAllMechanics; mechanics that need no gems are
		// skipped and kept.
		for (int i = _mechanics.Count - 1; i >= 0; i--)
		{
			EditorBoardMechanic mech = _mechanics[i];
			if (!mech.type.RequiresGems()) continue;

			RemoveMechanic(mech);
		}

		DataChange();
	}

	public void RemoveMechanicType(MechanicType type)
	{
		// Only the first mechanic of the type is removed; AddMechanic rejects duplicate types.
		EditorBoardMechanic mech = _mechanics.FirstOrDefault(m => m.type == type);
		if (mech == null) return;

		RemoveMechanic(mech);


		DataChange();
	}

	public void RemoveItem()
	{
		if (_item == null) return;

		// Destroy item from board space
		DestroyImmediate(_item.gameObject);

		DataChange();
	}

	public void RemoveAllRegions()
	{
		for (int i = _regions.Count - 1; i >= 0; i--)
		{
			EditorBoardRegion region = _regions[i];
			// RemoveRegion removes the entry from _regions, so the loop runs backward.
			RemoveRegion(region.index);
		}
		_regions.Clear();
		DataChange();
	}

	public void RemoveRegion(int index)
	{
		EditorBoardRegion region = _regions.FirstOrDefault(r => r.index == index);
		if (region == null) return;

		_regions.Remove(region);
		DestroyImmediate(region.gameObject);
		DataChange();
	}

	public void SelectMechanicType(MechanicType type)
	{
		EditorBoardMechanic mech = _mechanics.FirstOrDefault(m => m.type == type);
		if (mech != null)
		{
			if (this.onMechanicSelected != null) this.onMechanicSelected(this, new MechanicEventArgs(mech));
		}
	}

	public void UpdateRegion(EditorRegionDisplay regionDisplay)
	{
		EditorBoardRegion region = _regions.FirstOrDefault(r => r.index == regionDisplay.index);
		// Displays whose index this space lacks are ignored; otherwise the region is reinitialized
		// and shown or hidden according to isVisible.
		if (region == null) return;

		region.Initialize(regionDisplay);
		region.gameObject.SetActive(regionDisplay.isVisible);
	}

	#endregion
}
