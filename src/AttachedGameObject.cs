using UnityEngine;

/// <summary>
/// An effect made from a prefab beside the object it belongs to, in its own container so it can be
/// drawn on its own layer, that follows that object (or a marker on it) every frame. It is not a
/// child of that object, so its owner must call Destroy.
/// </summary>
public class AttachedGameObject
{
    private GameObject _gameObject;
    private Animator _anim;

    public GameObject gameObject {
        get { return _gameObject; }
    }

    /// <summary>
    /// With no container the effect goes beside the followed object, under the same parent.
    /// </summary>
    public AttachedGameObject(GameObject prefab, Transform container, GameObject follow, Transform followMarker = null)
    {
        Transform following = followMarker != null ? followMarker : follow.transform;
        _gameObject = GameObject.Instantiate(prefab, container != null ? container : follow.transform.parent, false);
        _gameObject.transform.position = following.position;
        FollowTransform follower = _gameObject.GetComponent<FollowTransform>();
        if (follower == null)
            follower = _gameObject.AddComponent<FollowTransform>();
        follower.following = following;
        _anim = _gameObject.GetComponentInChildren<Animator>(true);
    }

    public void Play(string animStateName)
    {
        _anim.Play(animStateName);
    }

    public void Destroy()
    {
        GameObject.Destroy(_gameObject);
    }
}
