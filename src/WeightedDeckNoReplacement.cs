/*
 * Draws weighted entries without replacement. Each added entry gets a separate copy in _items,
 * whose weight counts the draws left, and each draw lowers that count by one. When every count
 * reaches zero, the deck refills from the weights in _entries, so _items and _entries must keep
 * the same order and length. PreSelectItem and ExtractPreSelectedItem split a draw into choosing
 * and then consuming.
 */
using UnityEngine;

using System.Collections.Generic;

[System.Serializable]
public class WeightedDeckNoReplacement<T> : WeightedDeck<T>, ISerializationCallbackReceiver where T : IWeightedDeckEntry, new() {
	private int _totalItemWeights = 0;
	private T _preSelectedItem;

	[SerializeField, ReadOnly]
	private List<T> _items = new List<T>();
	private bool _shouldRefill = true;

	public override int totalWeights {
		get { return _totalItemWeights; }
	}
	public override void AddItem(T entry) {
		base.AddItem (entry);
		// Using copies means lowering draw counts leaves the entry weights untouched for Refill.
		AddItemCopy (entry);
	}
	void AddItemCopy(T entry) {
		T copy = new T();
		copy.Copy (entry);

		_items.Add (copy);
		_totalItemWeights += entry.weight;
	}
	public void Copy(WeightedDeckNoReplacement<T> deck) {
		_items.Clear ();
		_totalItemWeights = 0;

		// The base Copy calls the overridden AddItem for each entry, which rebuilds _items as
		// fresh copies.
		base.Copy (deck);
	}
	public override T GetItem() {
		if(_totalItemWeights == 0) {
			Debug.LogWarning("There are no more items to retrieve from this deck.");
			return default(T);
		}
		int selection = Random.Range (0, _totalItemWeights);
		for(int i = 0; i < _items.Count; i++) {
			if (_items[i].weight == 0) {
				continue;
			}

			if(selection < _items[i].weight) {
				// With remaining weights 2, 0, 1 and a pick of 2, the first entry fails and the
				// pick becomes 0. The zero entry is skipped, and the third is returned with its
				// weight lowered to 0. The total then hits 0, so the deck refills before
				// returning.
				_items[i].weight--;

				if(--_totalItemWeights == 0 && _shouldRefill) {
					Refill();
				}

				return _items[i];
			}

			selection -= _items[i].weight;
		}

		return default(T);
	}
	public T ExtractPreSelectedItem() {
		// Consumes the entry chosen by the last PreSelectItem, lowering its count and the total
		// the same way GetItem does.
		_preSelectedItem.weight--;
		if (--_totalItemWeights == 0 && _shouldRefill) {
			Refill();
		}
		return _preSelectedItem;
	}
	/// <summary>
	/// Pre-selects an item in the deck but does NOT remove it until ExtractPreSelectedItem is called.
	/// Useful for seeing what an item has been selected but not wanting to produce it yet.
	/// </summary>
	public virtual T PreSelectItem() {
		if (_totalItemWeights == 0) {
			Debug.LogWarning("There are no more items to pre-select from this deck.");
			return default(T);
		}
		int selection = Random.Range(0, _totalItemWeights);
		for (int i = 0; i < _items.Count; i++) {
			if (_items[i].weight == 0) {
				continue;
			}

			if (selection < _items[i].weight) {
				_preSelectedItem = _items[i];
				return _items[i];
			}

			selection -= _items[i].weight;
		}

		return default(T);
	}

	public void Refill() {
		Debug.Log("Refilling deck...");

		_totalItemWeights = 0;
		for(int i = 0; i < _items.Count; i++) {
			_items[i].weight = _entries[i].weight;
			_totalItemWeights += _entries[i].weight;
		}
	}
	#region ISerializationCallbackReceiver
	public void OnBeforeSerialize() {}

	public override void OnAfterDeserialize() {
		base.OnAfterDeserialize ();
		
		_totalItemWeights = 0;
		// Summing the copies keeps the draws that were left before serialization.
		for(int i = 0; i < _items.Count; ++i) {
			_totalItemWeights += _items[i].weight;
		}
	}
	#endregion
}
