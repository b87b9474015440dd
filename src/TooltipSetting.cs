/*
 * Base asset for tooltip placement: whether the tooltip shows above its target, its vertical
 * offset, its arrow height, and whether it takes the target's Y scale.
 */
using System;
using UnityEngine;

[Serializable]
public class TooltipSetting : ScriptableObject
{
	public bool showAbove {get{ return _showAbove; } }
	public float yOffset{ get{ return _yOffset; } }
	public float arrowHeight{ get{ return _arrowHeight; } }
	public bool inheritTargetYScale{ get{ return _inheritTargetYScale; } }

	[SerializeField] private float _yOffset;
	[SerializeField] private bool _inheritTargetYScale;
	[SerializeField] private bool _showAbove = true;
	[SerializeField] private float _arrowHeight = 32.0f;
}
