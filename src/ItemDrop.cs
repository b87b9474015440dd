/*
 * Weighted deck entry pairing an item index with its draw weight; Copy casts its argument to
 * ItemDrop, so it expects another ItemDrop.
 */
using UnityEngine;

public class ItemDrop : IWeightedDeckEntry
{
	public int value { get; set; }
	public int weight { get; set; }

	public void Copy(IWeightedDeckEntry entry)
	{
		value = (entry as ItemDrop).value;
		weight = entry.weight;
	}
}
