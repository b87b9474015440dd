/*
 * Shows a reward dialog through DialogManager with an item icon, a "+count" label and rays tinted
 * per icon. When tapped, it can launch several copies of the icon toward a CollectionTarget.
 * Meanwhile it pins that target's chosen element above dialogs, closes itself with a pop, and
 * waits for the copies to land before unpinning and calling the completion callback. The Show
 * overloads differ only in how the icon and count are supplied and whether flying sprites are set
 * up.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SoltaVex.Core;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GetItemDialog : AnimatedDialog
{
    private int _initialHudLayer;

    private System.Action _onComplete;
    private System.Action _onCollectSprite;

    [Serializable]
    private class RayColorSetting
    {
        public Sprite sprite;
        public Color color;
    }

    [SerializeField] private List<RayColorSetting> _rayColorSettings;

    private Dictionary<Sprite, Color> _rayColorLookupCache = null;

    [SerializeField] private Image _rays;
    [SerializeField] private Image _itemImage;
    [SerializeField] private TextMeshProUGUI _itemText;

    [SerializeField] private GameObject _trailPrefab;

    private CollectionTargetType _collectionTargetType;
    private int _numberOfFlyingSprites;

    public static void Show(StoreItem storeItem, CollectionTargetType collectionTargetType, int numberOfFlyingSprites, System.Action onComplete = null, System.Action onCollectSprite = null)
    {
        GetItemDialog dialog = DialogManager.ShowDialog<GetItemDialog>();
        dialog.Initialize(storeItem.iconSprite, storeItem.countText, collectionTargetType, numberOfFlyingSprites, onComplete, onCollectSprite);
    }

    /// <summary>
    /// These overloads call the short Initialize, so no collection target or sprite count is set.
    /// </summary>
    public static void Show(StoreItem storeItem, System.Action onComplete = null)
    {
        GetItemDialog dialog = DialogManager.ShowDialog<GetItemDialog>();
        dialog.Initialize(storeItem.iconSprite, storeItem.countText, onComplete);
    }

    public static void Show(Sprite icon, int count, System.Action onComplete = null)
    {
        GetItemDialog dialog = DialogManager.ShowDialog<GetItemDialog>();
        dialog.Initialize(icon, count.ToString(), onComplete);
    }

    public static void Show(Sprite icon, string countText, System.Action onComplete = null)
    {
        GetItemDialog dialog = DialogManager.ShowDialog<GetItemDialog>();
        dialog.Initialize(icon, countText, onComplete);
    }

    public static void Show(Sprite icon, string countText, CollectionTargetType collectionTargetType, int numberOfFlyingSprites, System.Action onComplete = null, System.Action onCollectSprite = null)
    {
        GetItemDialog dialog = DialogManager.ShowDialog<GetItemDialog>();
        dialog.Initialize(icon, countText, collectionTargetType, numberOfFlyingSprites, onComplete, onCollectSprite);
    }

    private Dictionary<Sprite, Color> _rayColorLookup
    {
        get
        {
            // Built once on first use; duplicate sprites in _rayColorSettings make that first
            // build throw.
            return _rayColorLookupCache ?? (_rayColorLookupCache = _rayColorSettings.ToDictionary(x => x.sprite, x => x.color));
        }
    }

    public void Initialize(Sprite icon, string countText, CollectionTargetType collectionTargetType, int numberOfFlyingSprites, System.Action onComplete = null, System.Action onCollectSprite = null)
    {
        Color rayColor;
        // An icon with no entry keeps the rays' existing color.
        if (_rayColorLookup.TryGetValue(icon, out rayColor))
        {
            _rays.color = rayColor;
        }

        _itemImage.sprite = icon;
        // The prefix is always added, so countText "5" shows "+5" and an empty text shows a lone
        // "+".
        _itemText.text = "+" + countText;

        _onComplete = onComplete;
        _onCollectSprite = onCollectSprite;
        _collectionTargetType = collectionTargetType;
        _numberOfFlyingSprites = numberOfFlyingSprites;
    }

    /// <summary>
    /// Leaves the collection target and sprite count untouched, so on a fresh dialog the count is
    /// zero and a tap flies nothing. An empty count text gives a blank label rather than a lone
    /// "+".
    /// </summary>
    public void Initialize(Sprite icon, string countText, System.Action onComplete = null)
    {
        Color rayColor;
        if (_rayColorLookup.TryGetValue(icon, out rayColor))
        {
            _rays.color = rayColor;
        }

        _itemImage.sprite = icon;
        _itemText.text = string.IsNullOrEmpty(countText) ? string.Empty : "+" + countText;

        _onComplete = onComplete;
    }

    private IEnumerator AnimateFly(RectTransform flyToRectTransform, float delay, bool flipped, Action onBeganFly, Action onComplete)
    {
        // The trail is parented to the dialog's parent rather than to the dialog, and its sprite
        // copies the icon being shown.
        var effect = Instantiate(_trailPrefab, transform.parent);

        var spriteRenderer = effect.GetComponentInChildren<SpriteRenderer>(true);
        spriteRenderer.sprite = _itemImage.sprite;

        // delay staggers the launches. onBeganFly runs only after the delay, and the close wait
        // counts those calls.
        yield return new WaitForSeconds(delay);

        onBeganFly();

        if (flipped)
        {
            effect.GetComponent<DynamicEffectCurve>().PlaySpriteFlipped(
                _itemImage.GetComponent<RectTransform>(),
                flyToRectTransform,
                onComplete);
        }
        else
        {
            effect.GetComponent<DynamicEffectCurve>().PlaySprite(
                _itemImage.GetComponent<RectTransform>(),
                flyToRectTransform,
                onComplete);
        }
    }

    public void HandleTapped()
    {
        // CloseCoroutine runs on a new, separate GameObject, so its waiting and callbacks aren't
        // tied to this dialog, which closes partway through.
        var coroutineDaemon = new GameObject("_CoroutineWrapper", typeof(CoroutineWrapperBehaviour)).GetComponent<CoroutineWrapperBehaviour>();
        coroutineDaemon.StartCoroutine(CloseCoroutine(coroutineDaemon));
    }

    private IEnumerator CloseCoroutine(CoroutineWrapperBehaviour coroutineDaemon)
    {
        int startedFlyingSprites = 0;
        int completedFlyingSprites = 0;

        Camera originalPinnedCamera = null;
        LayerSortingHelper pinned = null;

        CollectionTarget collectionTarget = CollectionTarget.GetCollectionTarget(_collectionTargetType);
        if (collectionTarget != null)
        {
            pinned = collectionTarget.objectToPinAboveGetItemDialogs;
            if (pinned != null)
            {
                DialogManager.PinElementAboveUI(pinned);
            }

            // Example with three sprites: the delays are 0, 0.05 and 0.1 seconds, and the first
            // and third fly flipped, so launches alternate curve direction. The fly coroutines run
            // on this dialog, and their lambdas share the two counters with the wait below.
            for (var i = 0; i < _numberOfFlyingSprites; ++i)
            {
                StartCoroutine(AnimateFly(
                    collectionTarget.GetComponent<RectTransform>(),
                    i * 0.05f,
                    i % 2 == 0,
                    () => { ++startedFlyingSprites; },
                    () =>
                    {
                        // _onCollectSprite fires once for each landed sprite, before the completed
                        // count is raised.
                        if (_onCollectSprite != null)
                        {
                            _onCollectSprite();
                        }

                        ++completedFlyingSprites;
                    }));
            }
        }

        // The dialog closes right away without waiting for the sprites.
        Close(AnimatedDialog.TransitionStyle.Pop);

        if (collectionTarget != null)
        {
            // Waits until at least one sprite has started and all started ones have landed. With
            // zero flying sprites it does not wait.
            yield return new WaitWhile(() => completedFlyingSprites < startedFlyingSprites || (startedFlyingSprites == 0 && _numberOfFlyingSprites > 0));
            if (pinned != null)
            {
                DialogManager.UnpinElementAboveUI(pinned);
            }
        }

        // Runs after the landing wait and unpin, or right after closing when there is no
        // collection target.
        if (_onComplete != null)
        {
            _onComplete();
        }
    }
}
