/*
 * Groups the sprites for one item's visual states: normal, outline, selected, silhouette,
 * predicted and big-match selected. Each comes from its own serialized field through a read-only
 * property.
 */
using System;
using UnityEngine;

[Serializable]
[CreateAssetMenu(menuName = "ItemSpriteSet")]
public class ItemSpriteSet : ScriptableObject {
	/// <summary>
	/// Any sprite left unassigned in the asset is returned as null by its property.
	/// </summary>
	[SerializeField] private Sprite _normal;
	[SerializeField] private Sprite _outline;
	[SerializeField] private Sprite _selected;
	[SerializeField] private Sprite _silhouette;
	[SerializeField] private Sprite _predicted;
	[SerializeField] private Sprite _bigMatchSelected;
	
	#region Field Access
	
	public Sprite normal { get { return _normal; } }
	public Sprite outline { get { return _outline; } }
	public Sprite selected { get { return _selected; }}
	public Sprite silhouette { get { return _silhouette; }}
	public Sprite predicted { get { return _predicted; } }
	public Sprite bigMatchSelected { get { return _bigMatchSelected; } }
    
	#endregion
}
