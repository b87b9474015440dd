/*
 * An uncapped Currency whose amount is split by ICurrencySource, with a CurrencyAmount for each
 * source; total is their sum. The source-less Adjust, AdjustTo and SetCap only log errors, so
 * changes must go through the sourced Adjust. Deferred changes sit in the shared base list tagged
 * with their source, and ProcessDeferredFromSource applies them one source at a time. The
 * per-source map is flattened to entries for serialization, then rebuilt with listeners attached
 * again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

[Serializable]
public class MultiSourcedCurrency : Currency, ISerializationCallbackReceiver
{
	[Serializable]
	class SourceCurrencyAmountEntry
	{
		[SerializedName("CSRC")]
		[SerializeField]
		SerializableTypedReference _currencySource = new SerializableTypedReference();

		public ICurrencySource currencySource
		{
			get => _currencySource.GetValue<ICurrencySource>();
			set => _currencySource.SetValue(value);
		}
		public CurrencyAmount amount;
	}
	[SerializeField]
	[SerializedName("SRCES")]
	List<SourceCurrencyAmountEntry> _sourceEntries;

	/// <summary>
	/// Sources are matched through their Equals and GetHashCode, the dictionary's default comparer.
	/// </summary>
	Dictionary<ICurrencySource, CurrencyAmount> _amountPerSource = new Dictionary<ICurrencySource, CurrencyAmount>();

	public MultiSourcedCurrency(CurrencyType type) : base(type, -1) { }


	public override int total => GetTotalFromAllSources(); 

	/// <summary>
	/// The deferred sum is not clamped, since this class has no cap.
	/// </summary>
	public override int totalIncludingDeferredAdjustments
	{
		get
		{
			int total = GetTotalFromAllSources();

			// Pending deltas from all sources are added with no clamping: total 10 with pending +3
			// and -1 gives 12.
			int deferredSum = _deferredAdjustments.Sum(x => x.delta);

			return total + deferredSum;
		}
	}


	~MultiSourcedCurrency()
	{
		if (_amountPerSource == null)
		{
			return;
		}

		foreach (var amt in _amountPerSource.Values)
		{
			RemoveEventListeners(amt);
		}
	}

	public override void Adjust(int delta, bool isDeferred = false)
	{
		Debug.LogError($"Called Adjust() without an ICurrencySource on MultiSourcedCurrency type: {_type}");
	}

	public override void AdjustTo(int target, bool isDeferred = false)
	{
		Debug.LogError($"Called AdjustTo() without an ICurrencySource on MultiSourcedCurrency type: {_type}");
	}

	public void Adjust(ICurrencySource source, int delta, bool isDeferred = false)
	{
		var newAdjustment = new CurrencyAdjustment(delta, source);
		// A new source gets an entry even when the change is only deferred, so ProcessAllDeferred
		// will visit that source later.
		var amount = GetAmountForSource(source);

		if (isDeferred)
		{
			_deferredAdjustments.Add(newAdjustment);
		}
		else
		{
			amount.Apply(newAdjustment);
		}
	}

	CurrencyAmount GetAmountForSource(ICurrencySource source)
	{
		CurrencyAmount amount = null;

		if (!_amountPerSource.TryGetValue(source, out amount))
		{
			amount = new CurrencyAmount(-1);
			SetEventListeners(amount);
			_amountPerSource.Add(source, amount);
		}

		return amount;
	}

	public int GetTotalForSource(ICurrencySource source, bool includeDeferred = false)
	{
		CurrencyAmount amount = null;
		if (!_amountPerSource.TryGetValue(source, out amount))
		{
			// An unknown source reads as 0 and, unlike GetAmountForSource, is not added to the
			// map.
			return 0;
		}

		if (!includeDeferred)
		{
			return amount.value;
		}

		var deferredAdjustmentsForSource = _deferredAdjustments.Where(x => x.source.Equals(source));
		int deferredSum = deferredAdjustmentsForSource.Sum(x => x.delta);

		return amount.value + deferredSum;
	}

	int GetTotalFromAllSources()
	{
		int total = 0;

		foreach (var amt in _amountPerSource.Values)
		{
			total += amt.value;
		}

		return total;
	}

	public override bool ProcessAllDeferred()
	{
		bool processed = false;

		foreach (var source in _amountPerSource.Keys)
		{
			// processed goes second so every source is processed; if it went first, || would skip
			// the remaining sources after one succeeded.
			processed = ProcessDeferredFromSource(source) || processed;
		}

		return processed;
	}

	public bool ProcessDeferredFromSource(ICurrencySource source)
	{
		bool processed = false;
		var amount = GetAmountForSource(source);

		// Walking backwards lets RemoveAt drop entries without skipping the next one, so matching
		// adjustments are applied newest first.
		for (int i = _deferredAdjustments.Count - 1; i >= 0; i--)
		{
			if (source.Equals(_deferredAdjustments[i].source))
			{
				amount.Apply(_deferredAdjustments[i]);

				_deferredAdjustments.RemoveAt(i);
				processed = true;
			}
		}
		return processed;
	}

	public override void SetCap(int newCap)
	{
		Debug.LogError("MultiSourcedCurrency() does not support caps.");
	}

	public override void OnBeforeSerialize()
	{
		_sourceEntries = _amountPerSource.Select(x => new SourceCurrencyAmountEntry() {currencySource = x.Key, amount = x.Value }).ToList();
	}

	public override void OnAfterDeserialize()
	{
		// Rebuilt amounts get their listeners attached here, as new ones do in GetAmountForSource.
		// ToDictionary throws on a duplicate source.
		_amountPerSource = _sourceEntries.ToDictionary(x => x.currencySource, x => x.amount);
		foreach (var amt in _amountPerSource.Values)
		{
			SetEventListeners(amt);
		}
	}
}
