/*
 * Identifies a world in serializable form by its campaign reference and its index within that
 * campaign. It serves as a currency source and to look up world progress. The index is captured at
 * construction, so reordering the campaign's worlds changes which world it resolves to.
 */
using UnityEngine;
using System;

[Serializable]
public class WorldReference : ICurrencySource
{
    [SerializedName("WI"), SerializeField]
    int _worldIndex;

    [SerializedName("CREF"), SerializeField]
    CampaignReference _campaignReference;

    private WorldReference() {
    }

    public WorldReference(World world) {
        _worldIndex = world.indexInCampaign;
        _campaignReference = new CampaignReference(world.campaign);
    }

    public int worldIndex {
        get {
            return _worldIndex;
        }
    }

    public CampaignReference campaignReference {
        get {
            return _campaignReference;
        }
    }

    public World world {
        get {
            return _campaignReference.campaign.worlds[_worldIndex];
        }
    }

    public World nextWorld {
        get {
            if (_campaignReference.campaign.worlds.Count <= _worldIndex + 1) {
                return null;
            }

            return _campaignReference.campaign.worlds[_worldIndex + 1];
        }
    }

    /// <summary>
    /// Value equality on index and campaign reference, with a matching hash, so two references made
    /// from the same world match as dictionary keys.
    /// </summary>
    public override bool Equals(object obj) {
        var other = obj as WorldReference;
        return other != null && other._worldIndex == this._worldIndex && other._campaignReference.Equals(this._campaignReference);
    }

    public override int GetHashCode() {
        int hash = 17;
        hash = hash * 23 + this._worldIndex.GetHashCode();
        hash = hash * 23 + this._campaignReference.GetHashCode();
        return hash;
    }
}
