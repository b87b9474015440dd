/*
 * Keeps this object at a target transform's position, copying it on enable and then every frame;
 * rotation and scale are left alone.
 */
using UnityEngine;

public class FollowTransform : MonoBehaviour 
{
    public Transform following;

    public void OnEnable()
    {
        if( following != null )
        {
            transform.position = following.position;
        }
    }

    public void Update()
    {
        if( following != null )
        {
            transform.position = following.position;
        }
    }
}
