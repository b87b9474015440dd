/*
 * Plays a catch animation that pins an item to this mechanic's space, then hides the item and
 * lowers the requirement by one. Complete plays a finishing clip and hides the catcher once its
 * break particles have spawned and all been collected.
 */
using System.Collections;
using UnityEngine;

public class Catcher : BoardMechanic
{
    [SerializeField]
    private GameObject _itemOffsetMarker;
    [SerializeField]
    private ParticleSystem _breakParticles;

    public int numItemsBeingCaught;

    private Animator _anim;

    private void Start()
    {
        _anim = GetComponent<Animator>();
    }

    public IEnumerator Catch(BoardItem item)
    {
        item.SetSortingLayer(GameplayConfig.instance.collectorSettings.itemPullLayer);

        _anim.enabled = true;
        IEnumerator catchRoutine = _anim.PlayToCompletion("Catch");
        // The clip routine is stepped by hand rather than yielded, so that each frame both the
        // caught item and the space's own item follow the marker's animated height above the
        // space.
        while (catchRoutine.MoveNext())
        {
            float offset = _itemOffsetMarker.transform.localPosition.y;
            Vector3 animPos = space.transform.localPosition + new Vector3(0, offset, 0);

            item.transform.localPosition = animPos;
            space.item.transform.localPosition = animPos;

            yield return null;
        }

        // The Animator is enabled only while a clip is playing.
        _anim.enabled = false;
        
        item.Show(false);
        ReduceRequirementBy(1, false);
    }

    public IEnumerator Complete()
    {
        _anim.enabled = true;
        yield return _anim.PlayToCompletion("Complete");
        _anim.enabled = false;
        
        _breakParticles.gameObject.SetActive(true);
        _breakParticles.CallbackWhenParticlesSpawn(() =>
        {
            _breakParticles.CallbackWhenAllParticlesCollected(() => 
            {
                Show(false);
            });
        });
    }
}
