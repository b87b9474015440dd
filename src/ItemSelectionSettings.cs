/*
 * Holds the fade-in speed and intensity for highlighting spaces during item selection, exposed
 * through read-only getters.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "ItemSelectionSettings")]
public class ItemSelectionSettings : ScriptableObject {
	[SerializeField] private float _spaceFadeInSpeed = 0.25f;
	[SerializeField] private float _spaceFadeInIntensity = 0.25f;


	#region Field Access

	public float spaceFadeInSpeed { get { return _spaceFadeInSpeed; } }
	public float spaceFadeInIntensity { get { return _spaceFadeInIntensity; } }
	
	#endregion
}
