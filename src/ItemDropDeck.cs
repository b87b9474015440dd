using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Weighted deck that can limit a draw to a range of item indices.
/// </summary>
public class ItemDropDeck : WeightedDeck<ItemDrop>
{
	private List<int> _totalWeightsPerItem = new List<int>();

	public ItemDropDeck( ItemDropWeightTable weightTable )
	{
		for( int i = 0; i < weightTable.weights.Length; ++i )
		{
			var item = new ItemDrop();
			item.value = i;
			item.weight = weightTable.weights[ i ];

			AddItem( item );

			// Stores the running total after each item. Weights {5,3,2} give {5,8,10}, so entry i
			// holds the sum of weights 0..i.
			_totalWeightsPerItem.Add( _totalWeights );
		}
	}

	/// <summary>
	/// Draws from items 0..maxValue by shrinking the total weight for a moment. Using the example
	/// above, maxValue 1 draws within a total of 8.
	/// </summary>
	public ItemDrop GetItem( int maxValue )
	{
		_totalWeights = _totalWeightsPerItem[ maxValue ];
		var item = GetItem();
		// Puts back the full total so later unbounded draws cover every item.
		_totalWeights = _totalWeightsPerItem[ _totalWeightsPerItem.Count - 1 ];
		return item;
	}

	/// <summary>
	/// Gets an item within a range.
	/// </summary>
	/// <param name="minValue">Inclusively, any item above or equal to this value will be chosen.</param>
	/// <param name="maxValue">Inclusively, any item below or equal to this value will be chosen.</param>
	public ItemDrop GetItem( int minValue, int maxValue )
	{
		if( minValue == 0 )
			return GetItem( maxValue );

		// Range weight is prefix[max] − prefix[min−1]. In the example, min 1 and max 2 give 10 − 5
		// = 5.
		var totalWeights = _totalWeightsPerItem[ maxValue ] - _totalWeightsPerItem[ minValue - 1 ];
		// Random.Range with ints excludes the maximum, so random is in 0..total−1. The walk below
		// lands on the entry whose weight covers it.
		var random = Random.Range( 0, totalWeights );
		for( int i = minValue; i <= maxValue; ++i )
		{
			if( random < _entries[ i ].weight )
			{
				return _entries[ i ];
			}

			random -= _entries[ i ].weight;
		}

		return null;
	}
}
