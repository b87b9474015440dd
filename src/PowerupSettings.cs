/*
 * Holds powerup tuning, grouped by headers: a shared takeoff effect prefab, a tile burn prefab for
 * destroying, a maximum value for upgrading, and a swap animation duration.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "PowerupSettings")]
public class PowerupSettings : ScriptableObject {
	[Header("General")]
	[SerializeField] private GameObject _takeoffEffectsPrefab;

	[Header("Destroy")]
	[SerializeField] private GameObject _destroyTileBurnPrefab;
	
	[Header("Upgrade")]
	[SerializeField] private int _upgradeMaxValue;

	[Header("Swap")]
	[SerializeField] private float _swapAnimDuration = 0.5f;


	#region Field Access

	public GameObject takeoffEffectsPrefab { get { return _takeoffEffectsPrefab; } }
	public GameObject destroyTileBurnPrefab { get { return _destroyTileBurnPrefab; } }
	
	public float swapAnimDuration { get { return _swapAnimDuration; } }
	public int upgradeMaxValue { get { return _upgradeMaxValue; } }

	#endregion
}
