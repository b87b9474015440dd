/*
 * Keeps a list of weighted entries and a running sum of their weights, and draws one entry at
 * random with a chance proportional to its weight. Draws never remove entries. AddItem updates the
 * sum, and it is rebuilt after Unity deserializes the list.
 */
using UnityEngine;
/// <summary>
/// Weighted Deck. Brownfield from DDA Framework to make DDA conform to ShoeBox framework.
/// </summary>
using System.Collections.Generic;

[System.Serializable]
public class WeightedDeck<T> : ISerializationCallbackReceiver where T : IWeightedDeckEntry {
	protected int _totalWeights = 0;
	[SerializeField]
	protected List<T> _entries = new List<T>();

	public System.Collections.ObjectModel.ReadOnlyCollection<T> entrySettings {
		get { return _entries.AsReadOnly (); }
	}
	public virtual int totalWeights {
		get { return this._totalWeights; }
	}

	public virtual void AddItem(T entry) {
		_entries.Add (entry);
		_totalWeights += entry.weight;
	}

	public virtual void Copy(WeightedDeck<T> deck) {
		_entries.Clear ();
		_totalWeights = 0;

		foreach (T item in deck._entries) {
			AddItem (item);
		}
	}
	public virtual T GetItem() {
		// Picks a number in [0, total) and walks the entries, subtracting each weight. With
		// weights 3 and 1, picks 0 to 2 return the first entry and 3 returns the second.
		int selection = Random.Range (0, _totalWeights);

		for(int i = 0; i < _entries.Count; i++) {
			if(selection < _entries[i].weight) {
				return _entries[i];
			}
			selection -= _entries[i].weight;
		}

		return default(T);
	}
	#region ISerializationCallbackReceiver
	public void OnBeforeSerialize() {
		//don't need to do anything
	}

	public virtual void OnAfterDeserialize() {
		// The sum field is not serialized, so it is recomputed from the entry list here.
		_totalWeights = 0;

		for(int i = 0; i < _entries.Count; ++i) {
			_totalWeights += _entries[i].weight;
		}
	}
	#endregion
}
