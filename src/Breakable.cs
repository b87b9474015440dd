/*
 * An obstacle with layers, broken one layer per Break call. Layer objects 2 and 3 are shown at
 * Initialize according to the remaining count. Break plays the sound and animation for the layer
 * just lost and destroys the object after the final one. BreakFully plays the final animation and
 * only then counts the whole remaining requirement.
 */
using System.Collections;
using UnityEngine;

public class Breakable : BoardMechanic
{
    [SerializeField]
    Animator _anim;

    [SerializeField]
    GameObject _snowLevel2;

    [SerializeField]
    GameObject _snowLevel3;


    public override void Initialize(Board board, LevelSpaceMechanic setting)
    {
        base.Initialize(board, setting);

        // With 2 remaining, the level-2 layer shows and level 3 is hidden; with 1 remaining, both
        // are hidden.
        _snowLevel2.SetActive(amountRemaining >= 2);
        _snowLevel3.SetActive(amountRemaining >= 3);
    }

    public IEnumerator Break()
    {
        ReduceRequirementBy(1);

        _anim.enabled = true;

        if (amountRemaining == 0)
        {
            AudioManager.instance.PlaySound("tile_ice", 2);
            yield return StartCoroutine(_anim.PlayToCompletion("Break"));
            // There is no particle wait here, unlike Blocker: destruction is requested as soon as
            // the final animation ends.
            Destroy(gameObject);
        }
        else if (amountRemaining == 1)
        {
            AudioManager.instance.PlaySound("tile_ice", 1);
            yield return StartCoroutine(_anim.PlayToCompletion("Break2"));
        }
        else if (amountRemaining == 2)
        {
            AudioManager.instance.PlaySound("tile_ice", 0);
            yield return StartCoroutine(_anim.PlayToCompletion("Break3"));
        }

        _anim.enabled = false;
    }

    public IEnumerator BreakFully()
    {
        _anim.enabled = true;
        yield return StartCoroutine(_anim.PlayToCompletion("Break"));
        _anim.enabled = false;
        // Counting comes after the animation, so onComplete listeners run only once the break has
        // played.
        ReduceRequirementBy(amountRemaining);
    }
}
