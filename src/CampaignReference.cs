/// <summary>
/// Points to a campaign by storing only its campaignType; the campaign property resolves it through
/// Campaign.GetCampaign on every read.
/// </summary>
[System.Serializable]
public class CampaignReference
{
    [UnityEngine.SerializeField, SerializedName("CTYPE")] private CampaignType _campaignType;

    public Campaign campaign {
        get { return Campaign.GetCampaign(_campaignType); }
    }

    private CampaignReference() { }

    public CampaignReference(Campaign campaign) {
        _campaignType = campaign.campaignType;
    }

    public override bool Equals(object obj)
    {
        // The direct cast throws InvalidCastException for objects that are not CampaignReference.
        var other = (CampaignReference)obj;
        return other != null && _campaignType == other._campaignType;
    }

    public override int GetHashCode()
    {
        return _campaignType.GetHashCode();
    }
}
