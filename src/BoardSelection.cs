/*
 * Holds the board items chosen for a merge, each mapped to the neighbour it was added through, in
 * the order they were added. The first item added is the initial item, and its value is the
 * selection's value. SelectAll highlights the items at once, or as a ripple spreading out from the
 * initial item. RemoveMergingFromBoard slides the items onto their neighbours from the last added
 * backward, then upgrades the merge target. It keeps a lock until that finishes, and Clear does
 * nothing while the lock is held.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Hatched;
using UnityEngine;

public class BoardSelection : IEnumerable {

	private BoardItem  				   _initialItem    = null;
	private BoardItem                  _mergeTarget    = null;

	/// <summary>
	/// Maps each selected item to the neighbour it joined through; RemoveMergingFromBoard and
	/// MaskSelection read it by index.
	/// </summary>
	private IndexedDictionary<BoardItem, BoardItem> _items = new IndexedDictionary<BoardItem, BoardItem> ();

	private Task       _selectionRoutine = null;

	private WaitForSeconds _rippleSelectDelay = new WaitForSeconds(0.025f);
	/// <summary>
	/// Set during RemoveMergingFromBoard so that Clear cannot unhighlight or empty the items
	/// mid-merge.
	/// </summary>
	private bool _lock = false;
	private Hoarder _hoarder = null;

	public BoardItem mergeTarget { get { return _mergeTarget; } }
	public int value { get { return _initialItem.value; } }

	public void Add (BoardItem item, BoardItem neighbour) {
		if (_items.Count == 0) {
			_initialItem = item;
		}
		_items.Add(item, neighbour);
	}

	public void Clear () {
		if (!_lock) {
			if (_selectionRoutine != null) {
				_selectionRoutine.Stop();
			}
			DeselectAll();
			_items.Clear();
		}
	}

	public int Count { get { return _items.Count; } }

	public bool Contains (BoardItem item) {
		return _items.ContainsKey(item);
	}

	public IEnumerator GetEnumerator () {
		foreach (BoardItem key in _items.Keys) {
			yield return key;
		}
	}

	public BoardItem GetNeighbourOf (BoardItem item) {
		return _items[item];
	}

	/// <summary>
	/// Items already taken off the board have no space, so only their sprite is reset.
	/// </summary>
	private void DeselectAll () {
		foreach (BoardItem key in _items.Keys) {
			key.Highlight(false);
			if (key.space != null) {
				key.space.Highlight (false, default(ComboStatus));
			}
		}
	}

	public BoardItem GetRandomItem () {
		return _items.GetKeyAt(UnityEngine.Random.Range(0, _items.Count));
	}

	/// <summary>
	/// Drops every item whose position is not in the whitelist. The loop walks backward so that
	/// removals do not shift indices it has not yet visited.
	/// </summary>
	public void MaskSelection (List<BoardPosition> whitelist) {
		for (int i = _items.Count - 1; i >= 0; i--) {
			BoardItem item = _items.GetKeyAt(i);
			BoardPosition itemPosition = item.pos;
			if (!whitelist.Any(p => {
				return p.Equals(itemPosition);
			})) {
				_items.Remove (item);
			}
		}
	}

	/// <summary>
	/// Index 0, the initial item, is never slid. Each slide gets duration / Count and they run one
	/// after another, so 0.5 s over 5 items gives 0.1 s each. The upgrade still receives the full
	/// count, 5. SetMergeTarget must have been called before this.
	/// </summary>
	public IEnumerator RemoveMergingFromBoard (bool emphasis=false) {
		_lock = true;
		float duration = emphasis ? ItemMergeSettings.instance.emphasisSlideDuration : ItemMergeSettings.instance.slideDuration;
		float timePerItem = duration / _items.Count;
		for (int i = _items.Count - 1; i > 0; i--) {
			BoardItem item = _items.GetKeyAt(i);
			item.ClearSpaceUnderneath(false);
			item.RemoveFromSpace();
			if (_hoarder != null) {
				Hoarder sub = _hoarder.GetSubAt (item.pos);
				sub.AnimateRetract(_hoarder.GetNeighbourAt(sub.neighbour));
			}
			yield return Tweens.TranslateOverTime (item.transform, _items.GetValueAt(i).transform.localPosition, timePerItem);
			item.Show(false);
		}
		_mergeTarget.ClearSpaceUnderneath(false);
		if (_hoarder != null) {
			_hoarder.AnimateCompletion();
		}
		// The upgrade is polled each frame so that _lock holds until it completes, including the
		// extra second at value 12.
		Task merge = new Task(_mergeTarget.Upgrade(_items.Count));
		while (merge.Running) {
			yield return null;
		}
		_lock = false;
	}

	public void SelectAll (SelectionStyle selectionStyle, bool includeSpaces, ComboStatus comboStatus) {
		if (_selectionRoutine != null) {
			_selectionRoutine.Stop();
			DeselectAll();
		}
		_selectionRoutine = new Task(SelectAllRoutine(selectionStyle, includeSpaces, comboStatus));
	}

	/// <summary>
	/// In Ripple mode, step i highlights the items whose distance from the initial item is i. The
	/// ripple stops at the first distance that has no items.
	/// </summary>
	private IEnumerator SelectAllRoutine (SelectionStyle selectionStyle, bool includeSpaces, ComboStatus comboStatus) {
		if (selectionStyle == SelectionStyle.Instant) {
			foreach (BoardItem item in _items.Keys) {
				item.Highlight (true, comboStatus.isBigMatch);
				if (includeSpaces) {
					item.space.Highlight (true, comboStatus);
				}
			}
		} else if (selectionStyle == SelectionStyle.Ripple) {
			_initialItem.Highlight (true, comboStatus.isBigMatch);
			if (includeSpaces) {
				_initialItem.space.Highlight (true, comboStatus);
			}
			yield return _rippleSelectDelay;
			for (int i = 1; true; i++) {
				bool itemsSelected = false;
				foreach (BoardItem item in _items.Keys) {
					if (item == _initialItem) {
						continue;
					}
					if (item.pos.DistanceTo(_initialItem.pos) == i) {
						AudioManager.instance.PlaySound("gem_select_ripple");
						item.Highlight (true, comboStatus.isBigMatch);
						if (includeSpaces) {
							item.space.Highlight (true, comboStatus);
						}
						itemsSelected = true;
					}
				}
				if (!itemsSelected) {
					break;
				}
				yield return _rippleSelectDelay;
			}
		}
		// Cleared so that the next SelectAll or Clear does not stop a routine that has already
		// finished.
		_selectionRoutine = null;
	}

	public void SetHoarder (Hoarder hoarder) {
		_hoarder = hoarder;
	}

	public void SetMergeTarget (BoardItem item) {
		_mergeTarget = item;
	}
}
