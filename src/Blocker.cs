/*
 * A board obstacle that takes several hits, losing one level each time Break runs. For each hit it
 * plays a sound and a break animation chosen by how many levels remain. After the last hit it
 * waits for its particles to be collected and then removes itself. Initialize sets the starting
 * sprite from the requirement that the base class reads. Break and BreakFully are coroutines, so
 * callers must run them with StartCoroutine. Both count progress through ReduceRequirementBy, so
 * the base class raises its events.
 */
using System.Collections;
using UnityEngine;

public class Blocker : BoardMechanic
{
    [SerializeField]
    Animator _anim;

    [SerializeField]
    Sprite _rockLevel1;

    [SerializeField]
    Sprite _rockLevel2;

    [SerializeField]
    Sprite _rockLevel3;

    [SerializeField]
    ParticleSystem _breakParticles;


    public override void Initialize(Board board, LevelSpaceMechanic setting)
    {
        base.Initialize(board, setting);

        UpdateSprite();
    }

    public IEnumerator Break()
    {
        // The hit is counted first, so amountRemaining below already includes it. Starting at 3,
        // one Break leaves 2, which plays "Break 3" with sound variant 0.
        ReduceRequirementBy(1);

        // The animator is switched on only while a break animation plays and switched off again at
        // the end.
        _anim.enabled = true;

        if (amountRemaining == 0)
        {
            AudioManager.instance.PlaySound("tile_rock", 2);
            yield return StartCoroutine(_anim.PlayToCompletion("Break 1"));

            // Destroy waits on the particle callback rather than on the animation, so the rock
            // object outlives its final animation.
            _breakParticles.CallbackWhenAllParticlesCollected(() => {
                Destroy(gameObject);
            });
        }
        else if (amountRemaining == 1)
        {
            AudioManager.instance.PlaySound("tile_rock", 1);
            yield return StartCoroutine(_anim.PlayToCompletion("Break 2"));
        }
        else if (amountRemaining == 2)
        {
            AudioManager.instance.PlaySound("tile_rock", 0);
            yield return StartCoroutine(_anim.PlayToCompletion("Break 3"));
        }

        _anim.enabled = false;
    }

    public IEnumerator BreakFully()
    {
        _anim.enabled = true;
        yield return StartCoroutine(_anim.PlayToCompletion("Break 1"));
        _breakParticles.CallbackWhenAllParticlesCollected(() => {
            Destroy(gameObject);
        });
        _anim.enabled = false;

        // The whole remaining requirement is counted only after the animation ends, so completion
        // fires once the rock has visibly broken.
        ReduceRequirementBy(amountRemaining);
    }

    /// <summary>
    /// Maps 1, 2 or 3 remaining to the three rock sprites; any other count leaves the current
    /// sprite as it is.
    /// </summary>
    void UpdateSprite()
    {
        if(amountRemaining == 1)
        {
            _sprite.sprite = _rockLevel1;
        }
        else if(amountRemaining == 2)
        {
            _sprite.sprite = _rockLevel2;
        }
        else if(amountRemaining == 3)
        {
            _sprite.sprite = _rockLevel3;
        }
    }
}
