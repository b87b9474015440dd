/// <summary>
/// Which of the campaigns a campaign is. Saves hold these numbers (CampaignReference "CTYPE"), so
/// keep them fixed.
/// </summary>
public enum CampaignType
{
    Core = 0,
    Special = 1,
    Weekly = 2,
    Editor = 3,
}
