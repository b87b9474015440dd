/*
 * Sets up a tooltip in one of two exclusive modes: a repeater reward showing an amount and a
 * currency sprite, or a single text line used for powerup descriptions. Each initializer shows its
 * own elements, hides the other mode's elements and sets the initialized flag.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RoostDragonTooltip : MonoBehaviour 
{
    [SerializeField]
    private TextMeshProUGUI _rewardCount;
    [SerializeField]
    private Image _rewardImage;
    [SerializeField]
    private GameObject[] _repeaterElements;
    [SerializeField]
    private TextMeshProUGUI _powerupText;

    private bool _isInitialized;

    public bool isInitialized
    {
        get { return _isInitialized; }
    }

    public void InitializeRepeater(World.RepeaterSetting settings)
    {
        _isInitialized = true;
        
        for (int i = 0; i < _repeaterElements.Length; i++)
        {
            _repeaterElements[i].SetActive(true);
        }

        _rewardCount.text = settings.amount.ToString();
        _rewardImage.sprite = UISettings.instance.GetSpriteForCurrency(settings.type);
        
        _powerupText.gameObject.SetActive(false);
    }

    public void InitializeText(string text)
    {
        _isInitialized = true;
        _powerupText.gameObject.SetActive(true);
        _powerupText.text = text;
        
        for (int i = 0; i < _repeaterElements.Length; i++)
        {
            _repeaterElements[i].SetActive(false);
        }
    }

    public void InitializePowerup(PowerupType type)
    {
        // Looks up the description for this powerup in the global tooltip settings and shows it in
        // text mode.
        InitializeText(Main.instance.tooltipSettings.powerupDragon.GetTextForPowerup(type));
    }
}
