/*
 * Offers extra moves when a level runs out of moves, either buying the pack or giving up, with
 * both outcomes reported through callbacks.
 */
#pragma warning disable 0649
using UnityEngine;
using System.Linq;
using TMPro;
using System;

public class NoMovesDialog : MonoBehaviour
{
	public Action onGiveUpPressed;
	public Action onBoughtExtraMoves;

	[SerializeField]
	private TextMeshProUGUI _buyExtraCostText;

	private Currency _extraMoves;
	private StorePack _storePack;

	/// <summary>
	/// Must run before BuyExtraMoves, which reads the cached store pack.
	/// </summary>
	public void Initialize()
	{
		_storePack = Main.instance.storeSettings.purchaseHooksData.noMovesPurchase;
		_extraMoves = Inventory.instance.GetCurrency(CurrencyType.ExtraMoves);

		_buyExtraCostText.text = _storePack.numericCost;
	}

	public void BuyExtraMoves()
	{
		// Without enough currency the premium store opens instead, listing packs that hold exactly
		// one premium currency item, and onBoughtExtraMoves is not raised.
		if (!_storePack.canAfford)
		{
			StoreDisplay store = DialogManager.ShowDialog<StoreDisplay>();
			store.Initialize(StoreDisplay.StoreDisplayHeaderType.Premium, pack => pack.storeItems.SingleOrDefault(x => x is PremiumCurrencyItem) != null);
		}
		else
		{
			_storePack.PurchaseWithFeedback(() =>
				{
					if (onBoughtExtraMoves != null)
						onBoughtExtraMoves();
				});
		}
	}

	public void GiveUp()
	{
		if (onGiveUpPressed != null)
			onGiveUpPressed();
	}
}
