/*
 * Pulls a list of board items onto this collector and lowers its requirement by their count.
 * CollectItems starts a float routine, a charge effect and a beam effect for every item and runs
 * them together in the tracker. When all the floats end, CollectionComplete hides every item
 * except the first and starts ItemCollectionRoutine. That coroutine shrinks and fades the first
 * item along with the count text and the item on the collector's own space, regrows the text and
 * that item, restores the first item and raises onItemsCollected. While beams exist, LateUpdate
 * aims and stretches each one at its item.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class Collector : BoardMechanic
{
    [SerializeField]
    private Animator _chargeAnim;
    
    public event EventHandler<Collector, System.EventArgs> onItemsCollected;

    /// <summary>
    /// Set for each collection and cleared at the end of ItemCollectionRoutine; index i in both
    /// effect lists belongs to item i.
    /// </summary>
    private List<BoardItem> _itemsBeingCollected;
    private List<GameObject> _itemChargeEffects;
    private List<GameObject> _beamEffects;

    private MultiTaskTracker _routineTracker;

    /// <summary>
    /// The value to collect is read from the item on the collector's own space.
    /// </summary>
    public int requiredValue { get { return space.item.value; } }

    public override void Initialize(Board board, LevelSpaceMechanic setting)
    {
        base.Initialize(board, setting);

        _routineTracker = new MultiTaskTracker(MultiTaskMode.ManualRun, true);
        _routineTracker.onAllCompleted += CollectionComplete;
    }

    public void CollectItems(List<BoardItem> items)
    {
        _itemsBeingCollected = items;
        _itemChargeEffects = new List<GameObject>();
        _beamEffects = new List<GameObject>();

        for (int i = 0; i < _itemsBeingCollected.Count; i++)
        {
            _itemsBeingCollected[i].SetSortingLayer(GameplayConfig.instance.collectorSettings.itemPullLayer);
            _routineTracker.Add(_itemsBeingCollected[i].FloatTo(this));

            var chargeEffect = GameObjectPooler.instance.GetObject("POOL_MagnetCharges");
            chargeEffect.transform.SetParent(_itemsBeingCollected[i].transform, false);
            _itemChargeEffects.Add(chargeEffect);

            var beamEffect = GameObjectPooler.instance.GetObject("POOL_MagnetBeams");
            // Beams start at the collector; LateUpdate then rotates and stretches them every
            // frame.
            beamEffect.transform.position = transform.position;
            _beamEffects.Add(beamEffect);
        }

        _chargeAnim.Play("MagnetStart");
        _routineTracker.Run();
    }

    private void CollectionComplete(MultiTaskTracker tracker, System.EventArgs e)
    {
        // The loop starts at 1 because item 0 stays visible for the shrink and fade, and its
        // charge effect stays on to play its end animation; only beam 0 is switched off separately
        // below.
        for (int i = 1; i < _itemsBeingCollected.Count; i++)
        {
            _itemsBeingCollected[i].Show(false);
            _itemChargeEffects[i].SetActive(false);
            _beamEffects[i].SetActive(false);
        }

        _beamEffects[0].SetActive(false);
        // A null beam list stops LateUpdate from touching the beams.
        _beamEffects = null;

        StartCoroutine(ItemCollectionRoutine());
    }

    private IEnumerator ItemCollectionRoutine()
    {
        // The requirement drops by one per collected item before the animation, so the
        // amountRemaining test below already includes this collection.
        ReduceRequirementBy(_itemsBeingCollected.Count, true);

        // Shut down the collector effects.
        _chargeAnim.Play("MagnetEnd");
        _itemChargeEffects[0].GetComponent<Animator>().Play("MagnetGemEnd");

        // Set our stuff to disappear.
        float itemScaleMult = _itemsBeingCollected[0].transform.localScale.x;
        float silhouetteScaleMult = _space.item.transform.localScale.x;
        float textScaleMult = _amountText.transform.localScale.x;
        StartCoroutine(Tweens.ScaleUsingCurve(_itemsBeingCollected[0].transform, GameplayConfig.instance.collectorSettings.shrinkAndFadeDuration, GameplayConfig.instance.collectorSettings.shrinkCurve, itemScaleMult));
        StartCoroutine(Tweens.ScaleUsingCurve(_amountText.transform, GameplayConfig.instance.collectorSettings.shrinkAndFadeDuration, GameplayConfig.instance.collectorSettings.shrinkCurve, textScaleMult));
        StartCoroutine(Tweens.ScaleUsingCurve(_space.item.transform, GameplayConfig.instance.collectorSettings.shrinkAndFadeDuration, GameplayConfig.instance.collectorSettings.shrinkCurve, silhouetteScaleMult));
        // Only the fade is awaited; the three scale tweens run alongside it over the same
        // duration.
        yield return StartCoroutine(Tweens.FadeUsingCurve(_itemsBeingCollected[0].sprite, GameplayConfig.instance.collectorSettings.shrinkAndFadeDuration, GameplayConfig.instance.collectorSettings.fadeItemCurve));

        // Bring in the updated collector
        if (amountRemaining > 0)
        {
            StartCoroutine(Tweens.ScaleUsingCurve(_amountText.transform, GameplayConfig.instance.collectorSettings.scaleUpDuration, GameplayConfig.instance.collectorSettings.scaleUpCurve, textScaleMult));
            yield return StartCoroutine(Tweens.ScaleUsingCurve(_space.item.transform, GameplayConfig.instance.collectorSettings.scaleUpDuration, GameplayConfig.instance.collectorSettings.scaleUpCurve, silhouetteScaleMult));
        }
        else
        {
            StartCoroutine(Tweens.ScaleUsingCurve(_amountText.transform, GameplayConfig.instance.collectorSettings.completedScaleUpDuration, GameplayConfig.instance.collectorSettings.completedScaleUpCurve, textScaleMult));
            yield return StartCoroutine(Tweens.ScaleUsingCurve(_space.item.transform, GameplayConfig.instance.collectorSettings.completedScaleUpDuration, GameplayConfig.instance.collectorSettings.completedScaleUpCurve, silhouetteScaleMult));
        }

        // Scale and colour are restored on item 0, undoing the shrink and fade, before it is
        // hidden.
        _itemsBeingCollected[0].transform.localScale = new Vector3(itemScaleMult, itemScaleMult, itemScaleMult);
        _itemsBeingCollected[0].sprite.color = Color.white;
        _itemsBeingCollected[0].Show(false);
        _itemChargeEffects[0].SetActive(false);

        for (int i = 0; i < _itemsBeingCollected.Count; i++)
        {
            // Every collected item, hidden or not, moves back from the pull layer set in
            // CollectItems to the board's item layer.
            _itemsBeingCollected[i].SetSortingLayer(_board.itemsLayer);
            
        }
        
        // Check iff completed and trigger the animation
        ReduceRequirementBy(0, false);
        
        if (onItemsCollected != null)
        {
            onItemsCollected(this, null);
        }

        _itemsBeingCollected = null;
    }

    private void LateUpdate()
    {
        if (_beamEffects != null && _beamEffects.Count > 0)
        {
            for (int i = 0; i < _beamEffects.Count; i++)
            {
                var beam = _beamEffects[i];

                // Beam i points from its own position to item i: Atan2 gives the angle about z and
                // the x scale is set to the distance. For example, an offset of (3, 4) gives about
                // 53.13 degrees and an x scale of 5.
                Vector3 v = _itemsBeingCollected[i].transform.position - beam.transform.position;
                float angle = Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg;
                beam.transform.localEulerAngles = new Vector3(0f, 0f, angle);
                beam.transform.localScale = new Vector3(v.magnitude, beam.transform.localScale.y, 1f);
            }
        }
    }
}
