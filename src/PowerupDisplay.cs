/*
 * Drives one powerup button: which of its free, stock or paid faces shows, its label, its
 * selection state and spending a use. UpdateState chooses the face by priority, free uses first,
 * then inventory stock, then paying through the store pack chosen in Initialize. Selection is
 * toggled by taps unless locked, mirrored on the linked PowerupDragon and reported through
 * onSelectionChange. Use spends a charge, and UseCompleted refreshes the faces afterward.
 */
#pragma warning disable 0649
using SoltaVex.Core;
using SoltaVex.Services.Localization;
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PowerupDisplay : MonoBehaviour
{
	public event EventHandler<PowerupDisplay, EventArgs> onSelectionChange;

	[SerializeField, Header("References")]
	private GameObject _stockButton;
	[SerializeField]
	private TextMeshProUGUI _stockUseText;
	[SerializeField]
	private GameObject _paidButton;
	[SerializeField]
	private GameObject _freeButton;
	[SerializeField]
	private TextMeshProUGUI _freeUseText;
	[SerializeField]
	private GameObject _coinIcon;
	[SerializeField]
	private TextMeshProUGUI _priceText;
	[SerializeField]
	private TextMeshProUGUI _noPriceText;
	[SerializeField]
	private GameObject _buttonContainer;
	[SerializeField]
	private TextMeshProUGUI[] _nameTextFields;
	[SerializeField]
	private GameObject _highlight;
	[SerializeField]
	private Transform _tapIndicationTarget;
	[SerializeField]
	private Animator _animator;

	[SerializeField, Header("State")]
	private PowerupType _type;
	[SerializeField]
	private int _order;

	private bool _isSelected;
	private bool _isLocked;
	private int _freeUses;
	private PowerupDragon _dragon;
	private StorePack _storePack;
	private string _typeAsVerb;

	public Transform tapIndicationTarget { get { return _tapIndicationTarget; } }
	public PowerupType type { get { return _type; } }
	public bool isUsable { get { return _buttonContainer.gameObject.activeSelf; } }
	public bool isSelected { get { return _isSelected; } }
	public int freeUses { get { return _freeUses; } }

	public void Initialize(PowerupType type, bool isUsable)
	{
		_type = type;
		_typeAsVerb = _type.AsLocalizedVerb();
		// Types other than these three leave _storePack unset.
		switch (_type)
		{
			case PowerupType.Destroy:
				_storePack = Main.instance.storeSettings.purchaseHooksData.destroyerPurchase;
				break;

			case PowerupType.Swap:
				_storePack = Main.instance.storeSettings.purchaseHooksData.swapperPurchase;
				break;

			case PowerupType.Upgrade:
				_storePack = Main.instance.storeSettings.purchaseHooksData.upgraderPurchase;
				break;
		}

		// An unusable powerup is locked and hidden, and since isUsable reads the hidden container
		// it reports false afterward.
		if (!isUsable)
		{
			Lock(true);
			_buttonContainer.gameObject.SetActive(false);
			gameObject.SetActive(false);
		}

		UpdateNameText();
		UpdateState();
	}

	public void InitializeDragon(GameObject dragonObject)
	{
		// Get ref to dragon
		_dragon = dragonObject.GetComponent<PowerupDragon>();
		_dragon.Initialize(this);
		// InitializeDragon must run before ToggleSelection, which calls into the dragon.
		_dragon.UpdateUseCount(1);

		UpdateState();
	}

	private void OnDisable()
	{
		// Hides the dragon along with this button.
		if (_dragon != null)
			_dragon.gameObject.SetActive(false);
	}

	private void UpdateState()
	{
		bool hasFreeUses = _freeUses > 0;
		// The PowerupType is cast to CurrencyType, so the stock count is the inventory currency
		// sharing its numeric value.
		bool hasStockUses = Inventory.instance.GetCurrency((CurrencyType)_type).total > 0;

		// Exactly one face shows, e.g. 0 free uses and 2 in stock shows the stock button labelled
		// 2, while 0 and 0 shows the paid button with the pack's price.
		_freeButton.SetActive(hasFreeUses);
		_stockButton.SetActive(!hasFreeUses && hasStockUses);
		_paidButton.SetActive(!hasFreeUses && !hasStockUses);

		_stockUseText.text = Inventory.instance.GetCurrency((CurrencyType)_type).total.ToString();
		_freeUseText.text = _freeUses.ToString();
		
		if (_animator.isActiveAndEnabled)
			_animator.SetBool("ShowPopup", _isSelected && !_stockButton.activeSelf);

		if (_paidButton.activeSelf)
		{
			_coinIcon.SetActive(true);
			_priceText.gameObject.SetActive(true);
			_priceText.text = _storePack.numericCost;
			_noPriceText.gameObject.SetActive(false);
		}
		else
		{
			_coinIcon.SetActive(false);
			_priceText.gameObject.SetActive(false);
			_noPriceText.gameObject.SetActive(true);
			_noPriceText.text = GameLocalizationSettings.main.freePowerupDisplay;
		}
	}

	public void AddFreeUses(int amount)
	{
		_freeUses += amount;
		UpdateState();
	}

	public float GetWorldTopEdge()
	{
		// Returns the lowest y of the container's world rectangle.
		return _buttonContainer.GetComponent<RectTransform>().GetWorldRect().min.y;
	}

	public void Highlight(bool on)
	{
		_highlight.SetActive(on);
	}

	public void Lock(bool yes)
	{
		_isLocked = yes;
	}

	public void OnTap()
	{
		if (_isLocked)
			return;

		ToggleSelection();
	}

	public void TryPurchase(Action onSuccess, Action onFailure, Action onCancel)
	{
		if (_storePack.canAfford)
		{
			Purchase(onSuccess, onFailure);
		}
		else
		{
			StoreDisplay store = DialogManager.ShowDialog<StoreDisplay>();
			store.Initialize(StoreDisplay.StoreDisplayHeaderType.Premium, pack => pack.storeItems.Any(x => x is PremiumCurrencyItem));
			// Once the store's purchase feedback finishes, the purchase is retried if now
			// affordable, otherwise onCancel runs.
			store.onAllPurchaseFeedbackComplete += () =>
			{
				if (_storePack.canAfford)
					Purchase(onSuccess, onFailure);
				else
					onCancel.Invoke();
			};
		}
	}

	private void Purchase(Action onSuccess, Action onFailure)
	{
		// Both callbacks are invoked without null checks, so callers must supply them.
		_storePack.Purchase(
			() => onSuccess.Invoke(),
			() => onFailure.Invoke());
	}

	public void ToggleSelection()
	{
		_isSelected = !_isSelected;
		_dragon.Select(_isSelected);
		_animator.SetBool("ShowPopup", _isSelected && !_stockButton.activeSelf);

		// While selected every name field shows the cancel label; deselecting restores the type
		// verb.
		UpdateNameText(_isSelected ? Main.instance.localizationSettings.systemLocalizationSettings.cancelButton : null);
		UpdateState();

		if (_highlight.activeSelf)
			Highlight(false);

		if (onSelectionChange != null)
			onSelectionChange(this, null);
	}

	private void UpdateNameText(LocalizableString customText = null)
	{
		string text = customText == null ? _typeAsVerb : (string)customText;
		for (int i = 0; i < _nameTextFields.Count(); i++)
		{
			_nameTextFields[i].text = text;
		}
	}

	public void Use()
	{
		UpdateNameText();

		// Free uses are spent before stock, and only a stock use changes and saves the inventory.
		if (_freeUses > 0)
		{
			_freeUses--;
		}
		else
		{
			Inventory.instance.GetCurrency((CurrencyType)_type).Adjust(-1);
			PersistentStore.instance.UpdateTrackedObject<Inventory>(Inventory.instance);
			PersistentStore.instance.WriteAll();
		}
	}

	public void UseCompleted()
	{
		// Faces refresh here rather than in Use, so the button changes only once the powerup's use
		// finishes.
		UpdateState();
	}
}
