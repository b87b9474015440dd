/*
 * Keeps the player's currencies behind a lazily created singleton, one Currency object per
 * CurrencyType. GetCurrency creates the matching subclass on first request and caches it, so all
 * callers share it. The dictionary itself is not a serialized field. OnBeforeSerialize flattens it
 * into CurrencyEntry records, and OnAfterDeserialize rebuilds it and registers lives with
 * TimeController again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class Inventory : ISerializationCallbackReceiver
{
	[Serializable]
	class CurrencyEntry
	{
		public CurrencyType type;

		[SerializeField]
		[SerializedName("CUR")]
		SerializableTypedReference _currency = new SerializableTypedReference();

		public Currency currency
		{
			get =>_currency.GetValue<Currency>();
			set => _currency.SetValue(value);
		}
	}

	#region Singleton
	static Inventory _instance;
	public static Inventory instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new Inventory();
			}
			return _instance;
		}
	}
	#endregion

	Dictionary<CurrencyType, Currency> _currencyLookup = new Dictionary<CurrencyType, Currency>();

	[SerializedName("CURS")]
	[SerializeField]
	List<CurrencyEntry> _currencies;

	/// <summary>
	/// Inventory is in charge of its own initializations.
	/// It shouldn't be constructed or initialized in a monobehavior's lifecycle,
	/// but as such the initialize function exists for determinism.
	/// </summary>
	public void Initialize()
	{
		// Any existing currencies are discarded before the defaults are seeded, so calling this on
		// a loaded inventory resets it.
		_currencies = new List<CurrencyEntry>();
		_currencyLookup = new Dictionary<CurrencyType, Currency>();

		// The lookup was just cleared, so this builds a fresh LifeCurrency and the cast cannot
		// give null.
		var livesCurrency = GetCurrency(CurrencyType.Lives) as LifeCurrency;

		livesCurrency.Fill(false);

		GetCurrency(CurrencyType.Premium).AdjustTo(Main.instance.economySettings.startingPremiumAmount, false);
	}

	public Currency GetCurrency(CurrencyType type)
	{
		Currency currency = null;
		if (!_currencyLookup.TryGetValue(type, out currency))
		{
			if (type.IsMultiSourced())
			{
				currency = new MultiSourcedCurrency(type);
			}
			else if (type == CurrencyType.Lives)
			{
				currency = new LifeCurrency(type, Main.instance.economySettings.livesCap);
				// Only a newly built lives currency is registered, so repeated lookups never
				// register it twice.
				TimeController.instance.RegisterPersistentObject(currency as IPersistOverTime);
			}
			else
			{
				// -1 is the cap passed for types that IsCapped reports as uncapped.
				currency = new Currency(type, -1);
			}

			_currencyLookup.Add(type, currency);
		}
		return currency;
	}

	public void OnBeforeSerialize()
	{
		_currencies = _currencyLookup.Select(x => new CurrencyEntry() { type = x.Key, currency = x.Value }).ToList();
	}

	public void OnAfterDeserialize()
	{
		// ToDictionary throws on a duplicate type, but OnBeforeSerialize writes exactly one entry
		// per key.
		_currencyLookup = _currencies.ToDictionary(x => x.type, x => x.currency);
		if (_currencyLookup.ContainsKey(CurrencyType.Lives))
		{
			TimeController.instance.RegisterPersistentObject(_currencyLookup[CurrencyType.Lives] as IPersistOverTime);
		}
	}
}
