using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A set of sprites looked up by sprite name. A reskin atlas names its sprites as the default atlas
/// does, so a sprite of one can be swapped for its namesake in the other.
/// </summary>
[Serializable]
public class SpriteAtlasAccessor
{
	[SerializeField] private List<Sprite> _sprites = new List<Sprite>();

	[NonSerialized] private Dictionary<string, Sprite> _lookup;

	/// <summary>
	/// Null when the atlas holds no sprite of that name.
	/// </summary>
	public Sprite GetSprite(string spriteName)
	{
		if (_lookup == null)
		{
			_lookup = new Dictionary<string, Sprite>();
			foreach (var sprite in _sprites)
			{
				if (sprite != null)
				{
					_lookup[sprite.name] = sprite;
				}
			}
		}

		Sprite found;
		_lookup.TryGetValue(spriteName, out found);
		return found;
	}

	public bool Contains(Sprite sprite)
	{
		return sprite != null && GetSprite(sprite.name) == sprite;
	}
}
