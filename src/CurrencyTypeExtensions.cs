/*
 * Extension methods that classify a CurrencyType and map it to related enums, each by a switch
 * whose default case covers every type not listed. ResolveRandomness is the one method that reads
 * game state: it turns RandomPowerup into a concrete powerup, checking player progress when
 * mustBeUnlocked is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class CurrencyTypeExtensions
{
	public static string ToRepeaterDisplayText(this CurrencyType type)
	{
		switch (type)
		{
			case CurrencyType.Premium:
				return GameLocalizationSettings.main.coinRepeaterLabel;
			default:
				return "ERROR";
		}
	}

	public static bool IsCapped(this CurrencyType type)
	{
		switch (type)
		{
			case CurrencyType.Lives:
				return true;
			default:
				return false;
		}
	}

	public static bool IsMultiSourced(this CurrencyType type)
	{
		switch (type)
		{
			case CurrencyType.EasyCompletion:
			case CurrencyType.MediumCompletion:
			case CurrencyType.HardCompletion:
				// These three completion types are the ones Inventory.GetCurrency stores as
				// MultiSourcedCurrency.
				return true;
			default:
				return false;
		}
	}

	public static bool IsPowerup (this CurrencyType type)
	{
		switch (type)
		{
			case CurrencyType.Swap:
			case CurrencyType.Destroy:
			case CurrencyType.Upgrade:
				return true;
			default:
				return false;
		}
	}

	public static bool IsValid (this CurrencyType type)
	{
		switch (type)
		{
			case CurrencyType.Error:
			case CurrencyType.Nothing:
				return false;
			default:
				return true;
		}
	}

	public static CurrencyType ResolveRandomness(this CurrencyType type, bool mustBeUnlocked = true)
	{
		if (type == CurrencyType.RandomPowerup)
		{
			var possibleRandPowerups = new List<CurrencyType>();
			// The loop walks the integer range from Swap to Upgrade, so it depends on the powerup
			// values being declared next to each other in CurrencyType.
			for (int i= (int) CurrencyType.Swap; i <= (int) CurrencyType.Upgrade; i++)
			{
				if (!mustBeUnlocked || PlayerProgress.instance.HasProgressEvent(((CurrencyType)i).ToPowerup().ToProgressEvent()))
				{
					possibleRandPowerups.Add((CurrencyType)i);
				}
			}
			// Int Random.Range excludes its upper bound: with Swap and Destroy unlocked, Range(0,
			// 2) yields index 0 or 1. When nothing qualifies, Premium is returned instead.
			return possibleRandPowerups.Count == 0 ? CurrencyType.Premium : possibleRandPowerups[UnityEngine.Random.Range(0, possibleRandPowerups.Count)];
		}

		// Every other type, Error and Nothing included, comes back unchanged.
		return type;
	}

	public static Difficulty ToDifficulty (this CurrencyType type)
	{
		switch (type)
		{
			case CurrencyType.EasyCompletion:
				return Difficulty.Easy;
			case CurrencyType.MediumCompletion:
				return Difficulty.Medium;
			case CurrencyType.HardCompletion:
				return Difficulty.Hard;
			default:
				return Difficulty.None;
		}
	}

	public static PowerupType ToPowerup(this CurrencyType type)
	{
		switch(type)
		{
			case CurrencyType.Swap:
				return PowerupType.Swap;
			case CurrencyType.Destroy:
				return PowerupType.Destroy;
			case CurrencyType.Upgrade:
				return PowerupType.Upgrade;
			default:
				return PowerupType.Error;			
		}
	}
}
