/*
 * Plays open and close animations on this dialog through its Animator, picking a state name from
 * the transition style. Start opens it with the pop style, and Close destroys the dialog's
 * GameObject once its animation has finished, then calls the optional callback.
 */
using System;
using UnityEngine;

public class AnimatedDialog : MonoBehaviour
{
    public enum TransitionStyle { Pop, Slide }

    private Animator _animator;

    private void Awake ()
    {
        // Awake caches the Animator so that Open, first called from Start, can use it.
        _animator = GetComponent<Animator>();
    }

    protected virtual void Start()
    {
        Open(TransitionStyle.Pop);
    }

    protected void Open(TransitionStyle style, Action onComplete = null)
    {
        string animation;

        if (style == TransitionStyle.Pop)
        {
            animation = ("Dialog_Open_Pop");
        }
        else
        {
            animation = ("Dialog_Open_Slide");
        }

        StartCoroutine(_animator.PlayToCompletion(animation, 0, onComplete));
    }

    protected void Close(TransitionStyle style, Action onComplete = null)
    {
        string animation;

        if (style == TransitionStyle.Pop)
        {
            animation = ("Dialog_Close_Pop");
        }
        else
        {
            animation = ("Dialog_Close_Slide");
        }

        // Destroy runs before onComplete, so the callback runs after this object has already been
        // flagged for removal.
        StartCoroutine(_animator.PlayToCompletion(animation, 0, () =>
        {
            Destroy(gameObject);

            if (onComplete != null)
                onComplete();
        }));
    }
}
