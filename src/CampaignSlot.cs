/*
 * Listing slot for one campaign that shows its name and a world count formatted with ZeroPad(2)
 * followed by " Worlds".
 */
using UnityEngine;
using UnityEngine.UI;

public class CampaignSlot : EditorListingSlot
{
    [SerializeField]
    private Text _nameText;

    [SerializeField]
    private Text _worldCountText;

    private Campaign _campaign;

    public Campaign campaign {
        get { return _campaign; }
    }

    public void Initialize(Campaign c) {
        _campaign = c;

        _nameText.text = _campaign.name;
        _worldCountText.text = _campaign.worlds.Count.ZeroPad(2) + " Worlds";
    }
}
