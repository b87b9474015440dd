/*
 * Holds per-item drop weights set in the inspector; the getter returns the stored array itself.
 */
using UnityEngine;

[CreateAssetMenu( menuName = "ItemDropWeightTable" )]
public class ItemDropWeightTable : ScriptableObject
{
    public int[] weights {
        get { return _weightsPerItem; }
    }

    [SerializeField] private int[] _weightsPerItem = default(int[]);
}
