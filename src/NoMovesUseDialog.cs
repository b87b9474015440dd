/*
 * Forwards the give-up and use-extra-moves buttons to their callbacks; a press does nothing when
 * its callback is unset.
 */
#pragma warning disable 0649
using UnityEngine;
using System;

public class NoMovesUseDialog : MonoBehaviour
{
	public Action onGiveUpPressed;
	public Action onUseExtraMovesPressed;

	private Currency _extraMoves;

	public void Initialize()
	{
		_extraMoves = Inventory.instance.GetCurrency(CurrencyType.ExtraMoves);
	}

	public void GiveUp()
	{
		if (onGiveUpPressed != null)
			onGiveUpPressed();
	}

	public void UseExtraMoves()
	{
		if (onUseExtraMovesPressed != null)
			onUseExtraMovesPressed();
	}
}
