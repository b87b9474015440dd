using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lets LayerManager place this object in a sorting layer. Its renderers and canvases all take the
/// layer given, and keep their authored orders relative to each other inside the block of orders
/// that LayerManager gives them. Parts under another LayerSortingHelper are that helper's.
/// </summary>
public class LayerSortingHelper : MonoBehaviour
{
	private List<Renderer> _renderers;
	private List<Canvas> _canvases;
	private List<int> _rendererOffsets = new List<int>();
	private List<int> _canvasOffsets = new List<int>();
	private int _rangeSize;

	/// <summary>
	/// Number of consecutive orders the block needs: lowest to highest authored order; 0 with
	/// nothing to sort.
	/// </summary>
	public int rangeSize
	{
		get { Collect(); return _rangeSize; }
	}

	public void SetSortingLayer(int layerId)
	{
		Collect();
		foreach (Renderer r in _renderers)
			r.sortingLayerID = layerId;
		foreach (Canvas c in _canvases)
			c.sortingLayerID = layerId;
	}

	/// <summary>
	/// The part authored lowest gets minOrder, e.g. authored 2, 3 and 5 with minOrder 10 become 10,
	/// 11 and 13.
	/// </summary>
	public void SetSortingOrders(int minOrder)
	{
		Collect();
		for (int i = 0; i < _renderers.Count; i++)
			_renderers[i].sortingOrder = minOrder + _rendererOffsets[i];
		for (int i = 0; i < _canvases.Count; i++)
			_canvases[i].sortingOrder = minOrder + _canvasOffsets[i];
	}

	/// <summary>
	/// Gathered once, before any order is applied, so the authored orders are the ones read.
	/// Nested canvases that do not override sorting follow their parent canvas and are left out.
	/// </summary>
	private void Collect()
	{
		if (_renderers != null)
			return;

		_renderers = new List<Renderer>(GetComponentsInChildren<Renderer>(true));
		_renderers.RemoveAll(r => r.GetComponentInParent<LayerSortingHelper>(true) != this);
		_canvases = new List<Canvas>(GetComponentsInChildren<Canvas>(true));
		_canvases.RemoveAll(c => c.GetComponentInParent<LayerSortingHelper>(true) != this || !(c.overrideSorting || c.isRootCanvas));

		int min = int.MaxValue;
		int max = int.MinValue;
		foreach (Renderer r in _renderers) { min = Mathf.Min(min, r.sortingOrder); max = Mathf.Max(max, r.sortingOrder); }
		foreach (Canvas c in _canvases) { min = Mathf.Min(min, c.sortingOrder); max = Mathf.Max(max, c.sortingOrder); }

		foreach (Renderer r in _renderers)
			_rendererOffsets.Add(r.sortingOrder - min);
		foreach (Canvas c in _canvases)
			_canvasOffsets.Add(c.sortingOrder - min);
		_rangeSize = (min > max) ? 0 : max - min + 1;
	}
}
