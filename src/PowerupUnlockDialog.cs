/*
 * Runs a powerup unlock sequence once Initialize is called. After the panel's delay animation, it
 * spawns the dragon and tutorial prefabs for the given type and plays their appear animations. It
 * shows the tutorial until the next click, then plays the close animations, destroys itself and
 * calls onClose. OnDestroy removes the spawned objects if the sequence is cut short.
 */
using System;
using System.Collections;
using UnityEngine;

public class PowerupUnlockDialog : MonoBehaviour
{
    public System.Action onClose;

    [SerializeField] private Animator _panelAnim;
    [SerializeField] private GameObject _destroyerDragonPrefab;
    [SerializeField] private GameObject _destroyerTutorialPrefab;
    [SerializeField] private GameObject _swapperDragonPrefab;
    [SerializeField] private GameObject _swapperTutorialPrefab;
    [SerializeField] private GameObject _upgraderDragonPrefab;
    [SerializeField] private GameObject _upgraderTutorialPrefab;

    private GameObject _dragonObj;
    private Animator _dragonAnim;

    private GameObject _tutorialObj;

    public void Initialize(PowerupType type)
    {
        StartCoroutine(Run(type));
    }

    private void OnDestroy()
    {
        if (_tutorialObj != null)
        {
            Destroy(_tutorialObj);
        }
        if (_dragonObj != null)
        {
            Destroy(_dragonObj);
        }
    }

    private IEnumerator Run(PowerupType type)
    {
        // PlayToCompletion runs as a nested coroutine, so each yield on it waits until that
        // coroutine ends.
        yield return StartCoroutine(_panelAnim.PlayToCompletion("Delay"));

        if (type == PowerupType.Destroy)
        {
            _dragonObj = Instantiate(_destroyerDragonPrefab);
            _tutorialObj = Instantiate(_destroyerTutorialPrefab);
        }
        else if (type == PowerupType.Swap)
        {
            _dragonObj = Instantiate(_swapperDragonPrefab);
            _tutorialObj = Instantiate(_swapperTutorialPrefab);
        }
        else if (type == PowerupType.Upgrade)
        {
            _dragonObj = Instantiate(_upgraderDragonPrefab);
            _tutorialObj = Instantiate(_upgraderTutorialPrefab);
        }

        _dragonAnim = _dragonObj.GetComponentInChildren<Animator>();
        // Both objects are parented with worldPositionStays false, so they keep their prefab
        // layout under this dialog.
        _dragonObj.transform.SetParent(transform, false);
        
        _tutorialObj.transform.SetParent(transform, false);
        // The tutorial stays hidden until the panel's appear animation finishes.
        _tutorialObj.SetActive(false);

        // The dragon's animation is started but not awaited, so the panel's animation sets the
        // pace.
        StartCoroutine(_dragonAnim.PlayToCompletion("Appear"));

        yield return StartCoroutine(_panelAnim.PlayToCompletion("Appear"));

        _tutorialObj.SetActive(true);

        while (true)
        {
            // Polled once per frame, so the first left click or tap after the tutorial appears
            // ends the wait.
            if (Input.GetMouseButtonDown(0))
            {
                break;
            }
            yield return null;
        }

        Destroy(_tutorialObj);

        StartCoroutine(_dragonAnim.PlayToCompletion("Close"));

        yield return StartCoroutine(_panelAnim.PlayToCompletion("Close"));

        Destroy(_dragonObj);
        Destroy(gameObject);

        // Destroy is deferred to the end of the frame, so onClose still runs after it.
        if (onClose != null)
        {
            onClose();
        }
    }
}
