/*
 * Editor-created asset holding a timestamp for content built into the player, exposed read-only.
 */
using UnityEngine;

[CreateAssetMenu]
public class ContentSettings : ScriptableObject
{
    [SerializeField]
    private int _buildIncludedContentTimestamp;

    public int buildIncludedContentTimestamp { get { return _buildIncludedContentTimestamp; } }
}
