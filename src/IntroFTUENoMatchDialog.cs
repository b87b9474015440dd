/*
 * Hides the continue object, reveals it after the delay, waits for a left click, then calls the
 * optional onContinue callback and destroys this GameObject.
 */
using System;
using System.Collections;
using UnityEngine;

public class IntroFTUENoMatchDialog : MonoBehaviour
{
    [SerializeField]
    private GameObject _continueObject;

    /// <summary>
    /// Assigned by the caller; if left null, the click just closes the dialog.
    /// </summary>
    public Action onContinue;

    [SerializeField]
    private float _secondsBeforeContinueAppears = 1;

    public IntroFTUENoMatchDialog()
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
 
        yield return new WaitUntil(() => Input.GetMouseButtonDown(0));

        if (onContinue != null) {
            onContinue();   
        }

        Destroy(gameObject);
    }
}
