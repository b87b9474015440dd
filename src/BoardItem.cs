/*
 * Holds a board piece whose integer value picks its sprite set. It moves between board spaces
 * through fall, float and settle tweens, and changes sprites for its highlight and outline states.
 * Upgrade runs the merge: a silhouette of the next value fades in over the item, the value rises
 * by one, and onUpgrade fires. At value 12 the item then leaves the board and fires onUpgrade
 * again with a bonus. Hiding the item hands it back to the pool given to Initialize. Shimmer swaps
 * in a shimmer material and property block, then restores the defaults cached in Awake.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using Hatched;

/// <summary>
/// Event data saying how many items merged into the upgraded item and how many bonus points go with
/// it; both are fixed at construction.
/// </summary>
public class ItemUpgradeArgs : EventArgs {
	
	private int _amountMatched = 0;
	private int _bonusPoints   = 0;

	public ItemUpgradeArgs (int amountMatched, int bonusPoints = 0) {
		_amountMatched = amountMatched;
		_bonusPoints   = bonusPoints;
	}

	public int amountMatched { get { return _amountMatched; } }
	public int bonusPoints   { get { return _bonusPoints;   } }
}

public class BoardItem : BoardElement {

	/// <summary>
	/// Raised once after each value increase, and a second time with amountMatched 1 and the
	/// maximum item bonus when the item reaches value 12 and leaves the board.
	/// </summary>
	public event EventHandler<BoardItem, ItemUpgradeArgs> onUpgrade;

	/// <summary>
	/// Shows the next value's silhouette during Upgrade, and is deactivated again once it has faded
	/// out.
	/// </summary>
	[SerializeField]
	protected SpriteRenderer _mergeOverlay     = null;

	[SerializeField]
	protected GameObject     _mechanicOverlay  = null;

	[SerializeField]
	private Material         _defaultMaterial = null;

	[SerializeField]
	private Material		 _fusionShimmerMaterial = null;

	[SerializeField]
	private Material		 _hintShimmerMaterial = null;

	/// <summary>
	/// Its id replaces a sorting layer of 0 passed to Upgrade, for both the fusion burst and the
	/// flare.
	/// </summary>
	[SerializeField, SortingLayer]
	private SortingLayerSetting _defaultUpdateEffectsLayer = null;

	[ReadOnly, SerializeField, Header("State")]
	private int              _value = 0;
	public  int           value { get { return _value; } }

	private ItemPool<BoardItem> _pool          = null;
	private ItemSpriteSet 		_spriteSet     = null;
	/// <summary>
	/// Captured in Awake before any shimmer has changed the sprite, so ShimmerRoutine can put the
	/// original properties back.
	/// </summary>
	private MaterialPropertyBlock _defaultProperties = null;
	private MaterialPropertyBlock _shimmerProperties = null;
	private Task				  _shimmerRoutine    = null;
	private Animation		      _anim              = null;

	/// <summary>
	/// SetValue reads _anim and ShimmerRoutine restores _defaultProperties, so Awake must have run
	/// before either is used.
	/// </summary>
	void Awake () {
		_anim = GetComponent<Animation>();
		_defaultProperties = new MaterialPropertyBlock();
		_sprite.GetPropertyBlock(_defaultProperties);
	}

	/// <summary>
	/// The value is set after the base Initialize, and the name is built from _pos; for example,
	/// col 3 and row 5 give BoardItem_3_5.
	/// </summary>
	public void Initialize (Board board, ItemPool<BoardItem> pool, BoardPosition pos, int value) {
		_pool = pool;
		Initialize(board, pos);
		SetValue(value);
		name = "BoardItem_" + _pos.col + "_" + _pos.row;
	}

	/// <summary>
	/// The shimmer runs as a separate Task that writes to this item's sprite every frame, so it is
	/// stopped here if still running.
	/// </summary>
	void OnDestroy () {
		if (_shimmerRoutine != null && _shimmerRoutine.Running) {
			_shimmerRoutine.Stop();
		}
	}

	/// <summary>
	/// After the base bookkeeping, the space is told to hold this item, so that HasItem and item
	/// lookups on that space find it.
	/// </summary>
	public override void AddToSpace (BoardSpace space) {
		base.AddToSpace(space);
		_space.ConnectItem(this);
	}

	/// <summary>
	/// True only if a space exists in that direction, holds an item of the same value, allows
	/// selection, and passes the optional predicate, which is called with this item's space and the
	/// adjacent one.
	/// </summary>
	public bool CanMatchWith (Direction dir, Func<BoardSpace, BoardSpace, bool> customPredicate=null) {
		BoardSpace adjSpace = space.GetAdjacent(dir);
		return adjSpace != null &&
			   adjSpace.HasItem(_value) &&
			   adjSpace.CanSelectItemHere() &&
			   (customPredicate == null || customPredicate(space, adjSpace));
	}

	/// <summary>
	/// Leaves the current space without joining another and takes the catcher's position. It
	/// returns the movement tween for the caller to run.
	/// </summary>
	public IEnumerator FallInto (Catcher catcher) {
		RemoveFromSpace();
		SetPosition(catcher.pos, false);
		return Tweens.TranslateOverTime (transform, _board.GetPositionAt (catcher.pos), GameplayConfig.instance.gravitySettings.fallDuration, GameplayConfig.instance.gravitySettings.easing);
	}

	/// <summary>
	/// The tween target is read first, and then the space and position switch to the destination at
	/// once. The board therefore treats the item as landed while it is still moving, and the fall
	/// sound plays at the start of the fall.
	/// </summary>
	public IEnumerator FallTo (BoardSpace destination) {
		RemoveFromSpace();
		IEnumerator coroutine = Tweens.TranslateOverTime (transform, _board.GetPositionAt (destination.pos), GameplayConfig.instance.gravitySettings.fallDuration, GameplayConfig.instance.gravitySettings.easing);
      
        //Play Sound
		AudioManager.instance.PlaySound("gem_fall");

		AddToSpace(destination);
		SetPosition(destination.pos, false);
		return coroutine;
	}

	/// <summary>
	/// Detaches from the board and returns the pull tween toward the collector; the logical
	/// position is not changed.
	/// </summary>
	public IEnumerator FloatTo (Collector collector) {
		RemoveFromSpace();
		return Tweens.TranslateOverTime (transform, _board.GetPositionAt (collector.pos), GameplayConfig.instance.collectorSettings.itemPullDuration, GameplayConfig.instance.collectorSettings.itemPullEasing);
	}

	public BoardItem GetAdjacentItem (Direction dir) {
		BoardSpace adjSpace = space.GetAdjacent(dir);
		return adjSpace != null ? adjSpace.item : null;
	}

	/// <summary>
	/// Freezing stops the outline animation and dims the overlay to 0.425 alpha; unfreezing resumes
	/// it at full white.
	/// </summary>
	public void FreezeOutline (bool yes) {
		_anim.enabled = !yes;
		_mechanicOverlay.GetComponent<SpriteRenderer>().color = yes ? new Color(1f, 1f, 1f, 0.425f) : Color.white;
	}

	/// <summary>
	/// Turning a highlight off always goes back to the normal sprite, whichever highlight was
	/// shown.
	/// </summary>
	public void Highlight (bool yes, bool isBigMatch = false) {
		if (isBigMatch) {
			_sprite.sprite = yes ? _spriteSet.bigMatchSelected : _spriteSet.normal;
		} else {
			_sprite.sprite = yes ? _spriteSet.selected : _spriteSet.normal;
		}
	}

	/// <summary>
	/// The outline sprite goes on the item itself, while the overlay shows the normal sprite and is
	/// animated on top.
	/// </summary>
	public void Outline (bool yes) {
		_sprite.sprite = yes ? _spriteSet.outline : _spriteSet.normal;
		_mechanicOverlay.SetActive(yes);
		_anim.enabled = yes;
		if (yes) {
			_mechanicOverlay.GetComponent<SpriteRenderer>().sprite = _spriteSet.normal;
		}
	}

	/// <summary>
	/// The item must currently be in a space, because _space is used before it is cleared.
	/// </summary>
	public override void RemoveFromSpace () {
		_space.DisconnectItem();
		_space = null;
	}

	public void Settle () {
		AudioManager.instance.PlaySound("gem_impact");
		StartCoroutine(SettleRoutine ());
	}

	private IEnumerator SettleRoutine () {
		yield return Tweens.OffsetOverTime(transform, new Vector3(0f, GameplayConfig.instance.gravitySettings.bounceMagnitude, 0f), GameplayConfig.instance.gravitySettings.bounceDuration, GameplayConfig.instance.gravitySettings.bounceCurve);
	}

	public void SetSortingLayer (SortingLayerSetting layer) {
		_sprite.sortingLayerName = layer.name;
	}

	/// <summary>
	/// A running outline animation means the outline is on, so it is turned off first; the new
	/// value then brings its own sprite set.
	/// </summary>
	public void SetValue (int value) {
		if (_anim.enabled) {
			Outline(false);
		}
		_value = value;
		_spriteSet = Main.instance.GetItemSpriteSet(_value);
		_sprite.sprite = _spriteSet.normal;
	}

	/// <summary>
	/// Stops any shimmer still running, so two shimmers never write to the sprite at once.
	/// </summary>
	public void Shimmer (ShimmerCause cause) {
		if (_shimmerRoutine != null && _shimmerRoutine.Running) {
			_shimmerRoutine.Stop ();
		}
		_shimmerRoutine = new Task(ShimmerRoutine(cause));
	}

	/// <summary>
	/// Causes other than Fusion and Hint keep the current material. _Rect holds the sprite's area
	/// in normalized texture coordinates; for example, x from 64 to 128 in a 256-wide texture gives
	/// 0.25 and 0.5.
	/// </summary>
	public IEnumerator ShimmerRoutine (ShimmerCause cause) {
		if (cause == ShimmerCause.Fusion) {
			_sprite.material = _fusionShimmerMaterial;
		} else if (cause == ShimmerCause.Hint) {
			_sprite.material = _hintShimmerMaterial;
		}
		
		_shimmerProperties = new MaterialPropertyBlock ();
		_sprite.GetPropertyBlock (_shimmerProperties);
		Sprite shimmerTarget = _sprite.sprite;
		Vector4 shimmerScale = new Vector4 (shimmerTarget.textureRect.min.x / (float)shimmerTarget.texture.width,
									        shimmerTarget.textureRect.min.y / (float)shimmerTarget.texture.height,
									 		shimmerTarget.textureRect.max.x / (float)shimmerTarget.texture.width,
									 		shimmerTarget.textureRect.max.y / (float)shimmerTarget.texture.height);
		_shimmerProperties.SetVector("_Rect", shimmerScale);

		// Progress runs from -0.25 to 1.25, a span of 1.5, and each frame adds deltaTime × 1.5 /
		// shimmerDuration. The sweep therefore takes shimmerDuration seconds; with a duration of
		// 0.75 s, it advances 2 per second.
		float progress = -0.25f;
		while (progress < 1.25f) {
			progress += Time.deltaTime * (1.5f / ItemMergeSettings.instance.shimmerDuration);
			_shimmerProperties.SetFloat ("_ShineLocation", progress);
			_sprite.SetPropertyBlock (_shimmerProperties);
			yield return null;
		}
		// Restore the block cached in Awake and the default material, so the default look returns whatever the
		// shimmer cause was.
		_sprite.SetPropertyBlock(_defaultProperties);
		_sprite.material = _defaultMaterial;
	}

	/// <summary>
	/// Hiding returns the item to its pool, so the item must have been initialized with a pool.
	/// </summary>
	public override void Show (bool yes) {
		base.Show(yes);
		if (!yes) {
			_pool.Add(this);
		}
	}

	/// <summary>
	/// The silhouette comes from the set for value + 1. The fusion burst plays only for values up
	/// to 10, and an effectsSortingLayer of 0 means the default layer. The gem scale curve is
	/// started with the current x scale as its multiplier.
	/// </summary>
	public IEnumerator Upgrade (int amountMatched, int bonusPoints = 0, string effectsLayer = null, int effectsSortingLayer=0) {
		
		ItemSpriteSet mergeSet = Main.instance.GetItemSpriteSet(value + 1);
		_mergeOverlay.gameObject.SetActive(true);
		_mergeOverlay.sprite = mergeSet.silhouette;
		_mergeOverlay.color = new Color(1f, 1f, 1f, 0f);
		if (_value <= 10) {
			GameObject fx = GameObjectPooler.instance.GetObject("POOL_ItemFusionFX");
			if (!string.IsNullOrEmpty(effectsLayer)) {
				fx.SetLayerOfHierarchy(LayerMask.NameToLayer(effectsLayer));
			}
			if (effectsSortingLayer == 0) {
				effectsSortingLayer = _defaultUpdateEffectsLayer.id;
			}
			LayerManager.instance.AddObject(fx, effectsSortingLayer, true);
			fx.transform.SetParent(transform, false);
			StartCoroutine(UpgradeEffects (fx));
		}

		float scaleMult = _sprite.transform.localScale.x;
		StartCoroutine(Tweens.ScaleUsingCurve (_sprite.transform, ItemMergeSettings.instance.gemScalingDuration, ItemMergeSettings.instance.gemScalingCurve, scaleMult));

		yield return new WaitForSeconds(ItemMergeSettings.instance.delayBeforeSilhouette);
		// Recorded before the expand tween, so the retract can return the overlay to this size.
		Vector3 revertScale = _mergeOverlay.transform.localScale;
		StartCoroutine(Tweens.ScaleOverTime (_mergeOverlay.transform, ItemMergeSettings.instance.fusionExpandScale, ItemMergeSettings.instance.fusionExpandDuration, ItemMergeSettings.instance.fusionExpandEasing));
		yield return StartCoroutine(Tweens.FadeOverTime (_mergeOverlay, 1f, ItemMergeSettings.instance.fusionExpandDuration, ItemMergeSettings.instance.fusionFadeInEasing));
    
		AudioManager.instance.PlaySound("gem_upgrade", _value);
		
		// Happens only after the silhouette has fully faded in, so the sprite change is hidden
		// beneath it.
		SetValue(_value + 1);
		StartCoroutine(FusionFlareAndShimmerEffects (effectsLayer, effectsSortingLayer));
		
		if (onUpgrade != null) {
			onUpgrade(this, new ItemUpgradeArgs(amountMatched, bonusPoints));
		}
		StartCoroutine(Tweens.ScaleOverTime (_mergeOverlay.transform, revertScale, ItemMergeSettings.instance.fusionRetractDuration, ItemMergeSettings.instance.fusionRetractEasing));
		yield return StartCoroutine(Tweens.FadeOverTime (_mergeOverlay, 0f, ItemMergeSettings.instance.fusionRetractDuration, ItemMergeSettings.instance.fusionFadeOutEasing));
		_mergeOverlay.gameObject.SetActive(false);

		// Reached when the item started the upgrade at 11. After a one-second pause, it leaves its
		// space, returns to the pool and reports the maximum item bonus.
		if (_value == 12) {
			yield return new WaitForSeconds(1f);
			RemoveFromSpace();
			Show (false);

			if (onUpgrade != null) {
				onUpgrade(this, new ItemUpgradeArgs(1, GameplayConfig.instance.itemScoring.maxItemBonus));
			}
		}
	}

	/// <summary>
	/// Waits for the starburst animation and the effect's own completion check. It then moves the
	/// effect back under its pool's container and takes it off LayerManager.
	/// </summary>
	private IEnumerator UpgradeEffects (GameObject fx) {
		ItemFusionEffect fusion = fx.GetComponent<ItemFusionEffect>();
		fusion.Initialize(_value);
		yield return StartCoroutine(fx.GetComponent<Animator>().PlayToCompletion("starburst"));
		yield return StartCoroutine(fusion.CompletionCheck());
		fx.transform.SetParent(GameObjectPooler.instance.GetPool("POOL_ItemFusionFX").container, false);
		LayerManager.instance.RemoveIfManaged(fx);
	}

	/// <summary>
	/// Starts after delayBeforeShimmerAndFlare and uses the same layer fallback as Upgrade. Once
	/// the flare animation ends, the flare is moved back to its pool container, deactivated and
	/// unregistered.
	/// </summary>
	private IEnumerator FusionFlareAndShimmerEffects (string effectsLayer, int effectsSortingLayer) {
		yield return new WaitForSeconds(ItemMergeSettings.instance.delayBeforeShimmerAndFlare);
		Shimmer(ShimmerCause.Fusion);
		GameObject postFlare = GameObjectPooler.instance.GetObject("POOL_ItemFusionFlares");
		if (!string.IsNullOrEmpty(effectsLayer)) {
			postFlare.SetLayerOfHierarchy(LayerMask.NameToLayer(effectsLayer));
		}
		if (effectsSortingLayer == 0) {
			effectsSortingLayer = _defaultUpdateEffectsLayer.id;
		}
		LayerManager.instance.AddObject(postFlare, effectsSortingLayer, true);
		postFlare.transform.SetParent(transform, false);
		postFlare.transform.localPosition = ItemMergeSettings.instance.postFlareOffset;
		yield return StartCoroutine(postFlare.GetComponent<Animator>().PlayToCompletion("ShimmerFlare"));
		postFlare.transform.SetParent(GameObjectPooler.instance.GetPool("POOL_ItemFusionFlares").container);
		postFlare.SetActive(false);
		LayerManager.instance.RemoveIfManaged(postFlare);
	}
}
