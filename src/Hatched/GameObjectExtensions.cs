/*
 * Helpers for GameObject hierarchies: a depth-first name search over descendants, component
 * presence checks built on GetComponent, and a layer change applied to a whole subtree.
 */
using UnityEngine;

namespace Hatched
{
	public static class GameObjectExtensions 
	{
	   public static Transform FindChildRecursive(this GameObject go, string childName)
	   {
	       // Searches depth-first: a match anywhere under an earlier child wins over a direct
	       // match on a later child, and go itself is never compared.
	       foreach (Transform child in go.transform)
	       {
	           if (child.name == childName) 
	           {
	               return child;
	           }
	           
	           var found = FindChildRecursive(child.gameObject, childName);
	           if (found != null) 
	           {
	               return found;
	           }
	       }
	       
	       return null;
	   }

	    public static bool HasComponent<T>( this GameObject go )
	    {
	        return ( go.GetComponent<T>() != null );
	    }

	    public static bool TryGetComponent<T>( this GameObject go, out T t )
	    {
	        t = go.GetComponent<T>();
	        return ( t != null );
	    }

        public static void SetLayerOfHierarchy( this GameObject go, int layerIndex )
        {
            // Passing true includes inactive descendants, and the result also holds go's own
            // transform.
            var transforms = go.GetComponentsInChildren<Transform>( true );
            foreach( var t in transforms )
            {
                t.gameObject.layer = layerIndex;
            }
        }
	}
}
