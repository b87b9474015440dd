/*
 * On start, hides the continue object, reveals it after the delay, then waits for a left click and
 * destroys this GameObject.
 */
using System.Collections;
using UnityEngine;

public class IntroFTUELevelComplete : MonoBehaviour
{
    [SerializeField]
    private GameObject _continueObject;

    [SerializeField]
    private float _secondsBeforeContinueAppears = 1;

    public IntroFTUELevelComplete()
    {
    }

    private void Start()
    {
        StartCoroutine(Run());
    }

    private IEnumerator Run()
    {
        _continueObject.SetActive(false);

        yield return new WaitForSeconds(_secondsBeforeContinueAppears);

        _continueObject.SetActive(true); 

        // Polled each frame, so clicks during the delay are ignored.
        yield return new WaitUntil(() => Input.GetMouseButtonDown(0));

        Destroy(gameObject);
    }
}
