/*
 * Describes a world's egg level: the identifier and stars required are serialized, while the
 * owning world and the loaded Level exist only at runtime. The level loads once and needs the
 * owning world set first.
 */
using System;
using UnityEngine;

public partial class World {
	[Serializable]
	public class EggLevelInfo {
		[NonSerialized]
		internal World _owningWorld;

		[SerializeField]
		private int _starsRequired;
		public int starsRequired {
			get {
				return _starsRequired;
			}
		}

		[SerializeField]
		internal string _levelIdentifier;
		public string levelIdentifier {
			get {
				return _levelIdentifier;
			}
		}

		[NonSerialized]
		private Level _levelCache;
		public Level level {
			get {
				return _levelCache ?? (_levelCache = Level.LoadLevel(this._owningWorld, _levelIdentifier));
			}
		}
	}
}
