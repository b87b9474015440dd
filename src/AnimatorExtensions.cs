using UnityEngine;
using System;
using System.Collections;

public static class AnimatorExtensions
{
    /// <summary>
    /// Plays the state from its start and yields once a frame until it has played through once
    /// (normalizedTime reaches 1) or the animator has left it, then calls onComplete. A speed of
    /// 0 holds it.
    /// </summary>
    public static IEnumerator PlayToCompletion( this Animator animator, string state, int layer = 0, Action onComplete = null )
    {
        animator.Play( state, layer, 0f );
        // The animator applies Play on its next update, so the state is read from the next frame.
        yield return null;
        while( animator.IsInState( state, layer ) && animator.GetCurrentAnimatorStateInfo( layer ).normalizedTime < 1f )
        {
            yield return null;
        }

        if( onComplete != null )
        {
            onComplete();
        }
    }

    public static bool IsInState( this Animator animator, string state, int layer = 0 )
    {
        return animator.GetCurrentAnimatorStateInfo( layer ).IsName( state );
    }
}
