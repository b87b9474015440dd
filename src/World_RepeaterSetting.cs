/*
 * Serialized settings for a world's repeating reward: an amount, a required time, a currency type
 * and optional text overrides.
 */
using UnityEngine;
using System;

public partial class World {
	[Serializable]
	public class RepeaterSetting {
		[SerializeField]
		private int _amount;
		public int amount {
			get {
				return _amount;
			}
		}

		[SerializeField]
		private int _timeRequired;
		public int timeRequired {
			get {
				return _timeRequired;
			}
		}

		/// <summary>
		/// Kept as the enum member's name, defaulting to Nothing, and converted with ToEnum on each
		/// read.
		/// </summary>
		[SerializeField]
		private string _type = CurrencyType.Nothing.ToString();
		public CurrencyType type {
			get {
				return _type.ToEnum<CurrencyType>();
			}
		}

		[SerializeField]
		private string _overrideRewardText = string.Empty;
		public string overrideRewardText {
			get {
				return _overrideRewardText;
			}
		}

		[SerializeField]
		private string _overrideTooltipText = string.Empty;
		public string overrideTooltipText {
			get {
				return _overrideTooltipText;
			}
		}
	}
}
