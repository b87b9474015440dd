/*
 * Asset of tunable world intro values: camera pan speed, delay between object reveals and a speed
 * multiplier on tap, exposed read-only.
 */
using UnityEngine;

[CreateAssetMenu]
public class WorldIntroSettings : ScriptableObject
{
	[SerializeField] private float _cameraPanSpeed = 5f;
	public float cameraPanSpeed {get{return _cameraPanSpeed;}}
	
	[SerializeField] private float _delayBetweenObjReveals = 0.1f;
	public float delayBetweenObjReveals {get{return _delayBetweenObjReveals;}}
	
	[SerializeField] private float _speedMultOnTap = 3f;
	public float speedMultOnTap {get{return _speedMultOnTap;}}
}
