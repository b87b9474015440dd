using System.Linq;
using UnityEngine;

/// <summary>
/// A HUD spot that rewards of one type fly to (e.g. the wallet's premium counter). GetItemDialog
/// finds the active one for its type.
/// </summary>
public class CollectionTarget : MonoBehaviour
{
    [SerializeField] private CollectionTargetType _type;
    [SerializeField] private LayerSortingHelper _objectToPinAboveGetItemDialogs;

    /// <summary>
    /// Lifted above the dialogs while rewards fly to this target, so they are seen landing; may be
    /// null.
    /// </summary>
    public LayerSortingHelper objectToPinAboveGetItemDialogs => _objectToPinAboveGetItemDialogs;

    /// <summary>
    /// Null when no active target of that type is on screen (always for None).
    /// </summary>
    public static CollectionTarget GetCollectionTarget(CollectionTargetType type)
    {
        return FindObjectsOfType<CollectionTarget>().FirstOrDefault(target => target._type == type && type != CollectionTargetType.None);
    }
}
