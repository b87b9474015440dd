/*
 * In play mode, spawns a child instance of a prefab when enabled and destroys it when disabled.
 * The prefab comes from the serialized reference or, if that is empty, is looked up by name in the
 * asset lookup. Nothing happens in edit mode. FakeNestedPrefabGhost only holds a reference to an
 * owning FakeNestedPrefab.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FakeNestedPrefab : MonoBehaviour
{
	[SerializeField] private GameObject _prefab;
	[SerializeField] private string _prefabName;
	
	private GameObject _instantiatedGameObject;
	
	private void OnEnable()
	{
		if (Application.isPlaying)
		{
			//Grab game object if we don't have one...
			var prefabToInstantiate = _prefab == null ? Main.instance.assetLookup.GetAsset<GameObject>(_prefabName) : _prefab;
			
			//Early out if we have no prefab to spawn
			if (prefabToInstantiate == null){return;}
			
			_instantiatedGameObject = GameObject.Instantiate(prefabToInstantiate);
			_instantiatedGameObject.transform.localPosition = Vector3.zero;
			_instantiatedGameObject.transform.localRotation = Quaternion.identity;
			
			// Parenting with worldPositionStays false keeps the zeroed local position and
			// rotation, so the instance sits at this object's origin.
			_instantiatedGameObject.transform.SetParent(this.transform, false);
		}
	}
	
	private void OnDisable()
	{
		if (Application.isPlaying)
		{
			GameObject.Destroy(_instantiatedGameObject);
		}
	}
	
	private void Update()
	{
	}
	
	private void OnDestroy()
	{
	}
}

public class FakeNestedPrefabGhost : MonoBehaviour
{
	[SerializeField] internal FakeNestedPrefab _owner;
}
