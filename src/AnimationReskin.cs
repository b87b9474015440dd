using UnityEngine;

/// <summary>
/// Reskins an animation made with one atlas: after the animator has set this frame's sprites, each
/// sprite taken from the source atlas is swapped for the sprite of the same name in the replacement
/// atlas.
/// </summary>
public class AnimationReskin : MonoBehaviour {
	public SpriteAtlasAccessor sourceAtlas {
		set { _sourceAtlas = value; }
	}

	public SpriteAtlasAccessor replacementAtlas {
		set { _replacementAtlas = value; }
	}

	private SpriteAtlasAccessor _sourceAtlas;
	private SpriteAtlasAccessor _replacementAtlas;

	private SpriteRenderer[] _renderers;

	void Awake() {
		// Only the renderers of the prefab itself; objects parented here later are not reskinned.
		_renderers = GetComponentsInChildren<SpriteRenderer>(true);
	}

	/// <summary>
	/// Runs after animation, so the swap is what gets drawn this frame.
	/// </summary>
	void LateUpdate() {
		if (_sourceAtlas == null || _replacementAtlas == null) {
			return;
		}

		foreach (var rend in _renderers) {
			if (rend != null && _sourceAtlas.Contains(rend.sprite)) {
				var replacement = _replacementAtlas.GetSprite(rend.sprite.name);
				if (replacement != null) {
					rend.sprite = replacement;
				}
			}
		}
	}
}
