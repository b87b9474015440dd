/*
 * Shows a free powerup's currency icon and its amount as "x" and the number, e.g. x3.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LevelStartPowerupDisplay : MonoBehaviour
{
	[SerializeField] private Image _icon;
	[SerializeField] private TextMeshProUGUI _amountText;
	
	public void Initialize(LevelFreePowerup freePowerup)
	{
		_icon.sprite = UISettings.instance.GetSpriteForCurrency(freePowerup.type.ToCurrency());
		_amountText.text = "x" + freePowerup.amount;
	}
}
