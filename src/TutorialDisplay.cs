/*
 * Plays a main animation, waits until OnTap is called, then plays an out animation and destroys
 * its own GameObject; Initialize starts this sequence.
 */
using UnityEngine;

public class TutorialDisplay : MonoBehaviour
{
    [SerializeField]
    private Animator _anim;
    [SerializeField]
    private string _mainAnimation;
    [SerializeField]
    private string _outAnimation;

    private bool _waitingForTap;

    public void Initialize()
    {
        StartCoroutine(Animate(0f));
    }

    private System.Collections.IEnumerator Animate(float delay = 0f)
    {
        if (delay != 0f)
            yield return new WaitForSeconds(delay);
        
        yield return StartCoroutine(_anim.PlayToCompletion(_mainAnimation));
        _waitingForTap = true;

        while(_waitingForTap)
        {
            yield return null;
        }

        yield return StartCoroutine(_anim.PlayToCompletion(_outAnimation));

        Destroy(gameObject);
    }

    public void OnTap()
    {
        // Taps that come before the main animation finishes are ignored, because the flag is set
        // only after it completes.
        if (_waitingForTap)
            _waitingForTap = false;
    }
}
