/*
 * Implements a layered tile with up to three levels, each shown by its own sprite. Break and
 * BreakFully only play the break animation and record whether the hit should clear every level.
 * MudPopped then lowers the requirement by one, or by all that remains, plays a sound and burst
 * effect chosen by the remaining count, and refreshes the sprite. On completion the tile removes
 * itself from its space and hides.
 */
using System.Collections;
using UnityEngine;

public class Clearable : BoardMechanic
{
    [SerializeField]
    private Animator _anim;
    
    [SerializeField]
    private Sprite _level1;
    [SerializeField]
    private Sprite _level2;
    [SerializeField]
    private Sprite _level3;

    /// <summary>
    /// Written by the latest Break or BreakFully call and read by MudPopped.
    /// </summary>
    private bool fullClear;

    public override void Initialize(Board board, LevelSpaceMechanic setting)
    {
        base.Initialize(board, setting);

        onComplete += RemoveWhenCompleted;
        
        UpdateSprite();
    }

    public IEnumerator Break()
    {
        fullClear = false;
        
        _anim.enabled = true;
        yield return StartCoroutine(_anim.PlayToCompletion("Break"));
        _anim.enabled = false;
    }

    public IEnumerator BreakFully()
    {
        fullClear = true;
        
        _anim.enabled = true;
        yield return StartCoroutine(_anim.PlayToCompletion("Break"));
        _anim.enabled = false;
    }

    public void MudPopped()
    {
        // With 3 remaining, a full clear subtracts 3 and leaves 0, choosing the first burst pool;
        // a normal break leaves 2 and chooses the third.
        ReduceRequirementBy(fullClear ? amountRemaining : 1, false);

        GameObject poolObj = null;
        if (amountRemaining == 0)
        {
            AudioManager.instance.PlaySound("tile_mud", 2, 1f);
            poolObj = GameObjectPooler.instance.GetObject("POOL_MudBursts1");
        }
        else if (amountRemaining == 1)
        {
            AudioManager.instance.PlaySound("tile_mud", 1, 1f);
            poolObj = GameObjectPooler.instance.GetObject("POOL_MudBursts2");
        }
        else if (amountRemaining == 2)
        {
            AudioManager.instance.PlaySound("tile_mud", 0, 1f);
            poolObj = GameObjectPooler.instance.GetObject("POOL_MudBursts3");
        }

        // Parenting to the tile without keeping world position puts the burst at the tile's
        // origin; unparenting while keeping world position leaves it there, independent of the
        // tile.
        poolObj.transform.localPosition = Vector3.zero;
        poolObj.transform.SetParent(gameObject.transform, false);
        poolObj.transform.SetParent(null, true);

        ParticleSystem ps = poolObj.GetComponent<ParticleSystem>();
        ps.Restart();
        ps.DeactivateWhenComplete();

        UpdateSprite();
    }

    private void RemoveWhenCompleted(BoardMechanic sender, System.EventArgs e)
    {
        onComplete -= RemoveWhenCompleted;
        RemoveFromSpace();
        Show(false);
    }

    private void UpdateSprite()
    {
        // Counts outside 1 to 3, including 0, leave the current sprite in place.
        if (amountRemaining == 1)
        {
            _sprite.sprite = _level1;
        }
        else if (amountRemaining == 2)
        {
            _sprite.sprite = _level2;
        }
        else if (amountRemaining == 3)
        {
            _sprite.sprite = _level3;
        }
    }
}
