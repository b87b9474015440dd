/*
 * Plays a SequenceData asset as a coroutine, stepping through its actions and letting each one
 * drive this component through ISequenceDelegate calls. Those calls place a template prefab in a
 * dialog, fill its named slots with character prefabs, move the scene root between shots and wait
 * for taps. Character names map to slot names in _slotsCharacterAliases, which SetUpSlot fills and
 * the text and lookup methods read, so a slot must be set up before its character is addressed.
 * Reset clears the template and the aliases; it runs on enable, on Stop and at the end of each
 * run. Game events arrive as IGameControllerDelegate calls and are forwarded to the matching
 * Func<bool> events.
 */
using SoltaVex.Core;
using SoltaVex.Hatched.Features.Sequences;
using SoltaVex.Hatched.Features.Sequences.Actions;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SequenceController : MonoBehaviour, IGameControllerDelegate, ISequenceDelegate
{
    /// <summary>
    /// Set by each ShowPlotPointSequence call and never cleared here, so it keeps the most recent
    /// sequence even after that run ends.
    /// </summary>
    private static SequenceData _lastPlotPointSequence;
    public static SequenceData lastPlotPointSequence { get { return _lastPlotPointSequence; } }
    /// <summary>
    /// Builds a throwaway GameObject carrying this component, runs the sequence on it, and destroys
    /// the object when the run finishes, before calling onComplete. Adding the component triggers
    /// OnEnable, so the controller starts from a reset state.
    /// </summary>
    public static SequenceController ShowPlotPointSequence(SequenceData plotPointSequence, Action onComplete = null)
    {
        _lastPlotPointSequence = plotPointSequence;
        var go = new GameObject("PlotPointController", typeof(SequenceController));
        var controller = go.GetComponent<SequenceController>();
        controller.Run(plotPointSequence, () =>
        {
            Destroy(controller.gameObject);
            if (onComplete != null) onComplete();
        }, false);
        return controller;
    }

    /// <summary>
    /// Dialog that hosts template instances. SetTemplate creates it on first need, and it is kept
    /// across templates until HideTemplate destroys it.
    /// </summary>
    GameObject _templateDisplay;
    [SerializeField] CanvasGroup _dialogGroup;

    SequenceTemplate _templateInstance;

    Dictionary<string, string> _slotsCharacterAliases = new Dictionary<string, string>();

    /// <summary>
    /// Cleared by the tapper's onTap handler; WaitForInput polls it each frame.
    /// </summary>
    bool _waitingForInput = false;

    /// <summary>
    /// Handle of the RunPlotPoint coroutine; running reports whether it is set.
    /// </summary>
    Coroutine _runningCoroutine;

    public void OnEnable()
    {
        Reset();
    }

    /// <summary>
    /// Replaces any current template instance with a fresh copy of templatePrefab, parented under
    /// the display dialog with its local transform kept (SetParent with false), then initializes
    /// it. The field is cleared before Destroy, since Destroy only takes effect later in the frame.
    /// </summary>
    public void SetTemplate(GameObject templatePrefab)
    {
        if (_templateInstance != null)
        {
            var go = _templateInstance.gameObject;
            _templateInstance = null;
            Destroy(go);
        }

        if (_templateDisplay == null)
        {
            _templateDisplay = DialogManager.ShowDialog("PlotPointTemplateDisplay");
        }

        var newObj = Instantiate<GameObject>(templatePrefab);
        newObj.transform.SetParent(_templateDisplay.transform, false);
        _templateInstance = newObj.GetComponent<SequenceTemplate>();
        _templateInstance.Initialize();
    }

    public void HideTemplate()
    {
        if (_templateInstance != null)
        {
            var go = _templateInstance.gameObject;
            _templateInstance = null;
            Destroy(go);
        }
        Destroy(_templateDisplay);
    }

    /// <summary>
    /// Needs a current template. Any object already in the slot is destroyed first; a null prefab
    /// leaves the slot empty and hides its root.
    /// </summary>
    public void SetUpSlot(string slotName, string characterName, GameObject prefab, bool flip)
    {
        var slot = _templateInstance.GetSlot(slotName);
        if (slot.addedGameObject != null)
        {
            Destroy(slot.addedGameObject);
            slot.addedGameObject = null;
        }

        if (prefab != null)
        {
            var newObj = Instantiate<GameObject>(prefab);
            slot.addedGameObject = newObj;

            slot.gameObjectRoot.gameObject.SetActive(true);
            // The slot's own flipped setting and the requested flip cancel out. For example, flip
            // true on a flipped slot gives false, so the root's x scale is made positive; if only
            // one of them is true, the x scale is made negative. Abs keeps repeat calls from
            // toggling the sign.
            var shouldFlip = flip ^ slot.flipped;
            slot.gameObjectRoot.localScale = shouldFlip ? new Vector3(-Mathf.Abs(slot.gameObjectRoot.localScale.x), slot.gameObjectRoot.localScale.y, slot.gameObjectRoot.localScale.z) : new Vector3(Mathf.Abs(slot.gameObjectRoot.localScale.x), slot.gameObjectRoot.localScale.y, slot.gameObjectRoot.localScale.z);
            newObj.transform.SetParent(slot.gameObjectRoot, false);
            newObj.transform.localPosition = Vector3.zero;
        }
        else
        {
            slot.gameObjectRoot.gameObject.SetActive(false);
        }

        // A non-empty name points its alias at this slot, replacing any earlier slot. An empty
        // name removes the alias stored under the empty key, and null leaves the aliases alone.
        if (!string.IsNullOrEmpty(characterName))
        {
            if (_slotsCharacterAliases.ContainsKey(characterName))
            {
                _slotsCharacterAliases[characterName] = slotName;
            }
            else
            {
                _slotsCharacterAliases.Add(characterName, slotName);
            }
        }
        else if (characterName != null && _slotsCharacterAliases.ContainsKey(characterName))
        {
            _slotsCharacterAliases.Remove(characterName);
        }
    }

    public void PlayAnimation(SequenceAnimation animation)
    {
    }

    public IEnumerator WaitForAnimation(SequenceAnimation animation)
    {
        yield return null;
    }

    public void StopAnimation(SequenceAnimation animation)
    {
    }

    public void SkipAllAnimations()
    {

    }

    /// <summary>
    /// This method and the two lookups below resolve a character through the aliases set by
    /// SetUpSlot. A name that was never set up makes the dictionary lookup throw
    /// KeyNotFoundException.
    /// </summary>
    public void ShowCharacterBubble(string characterName, bool show)
    {
        var slot = _slotsCharacterAliases[characterName];
        _templateInstance.SetDialogueForSlot(slot, null);
    }

    public void SetDialogueText(string characterName, string text)
    {
        var slot = _slotsCharacterAliases[characterName];
        _templateInstance.SetDialogueForSlot(slot, text);
    }

    public GameObject LookupCharacterRoot(string characterName)
    {
        var slotName = _slotsCharacterAliases[characterName];
        var slot = _templateInstance.GetSlot(slotName);
        return slot.addedGameObject;
    }

    public GameObject LookupTemplateRoot()
    {
        return _templateInstance.gameObject;
    }

    public GameObject LookupShot(string shot)
    {
        return _templateInstance.LookupShot(shot);
    }

    /// <summary>
    /// Moves and scales sceneRoot from its current pose to the translation and scale taken from the
    /// fit matrix of the shot's RectTransform against sceneRoot, sampling the curve once per frame.
    /// Cut and Pan replace customCurve; any other transition uses the curve passed in.
    /// </summary>
    public IEnumerator TransitionShot(string shot, ShotTransition transition, float time, AnimationCurve customCurve = null)
    {
        if (transition == ShotTransition.Cut)
        {
            customCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
        }
        else if (transition == ShotTransition.Pan)
        {
            customCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        }

        var go = _templateInstance.LookupShot(shot);
        var startTranslation = _templateInstance.sceneRoot.transform.localPosition;
        var startScale = _templateInstance.sceneRoot.transform.localScale;
        var mtx = go.GetComponent<RectTransform>().GetRectTransformFitMatrix(_templateInstance.sceneRoot.GetComponent<RectTransform>(), true);
        var translation = mtx.GetTranslation();
        var scale = mtx.GetScale();
        // Cut starts at t = 1 with a curve that is 1 everywhere, so the loop runs once and snaps
        // to the shot. For a Pan with time 2 and 0.5 s frames, t goes 0.25, 0.5, 0.75, 1, each
        // value eased by the curve.
        var t = transition == ShotTransition.Cut ? 1f : 0f;
        do
        {
            t += Time.deltaTime / time;
            t = Mathf.Min(1f, t);
            var adjustedT = customCurve.Evaluate(t);
            // LerpUnclamped lets a custom curve go outside 0 to 1 and overshoot the target.
            _templateInstance.sceneRoot.transform.localPosition = Vector3.LerpUnclamped(startTranslation, translation, adjustedT);
            _templateInstance.sceneRoot.transform.localScale = Vector3.LerpUnclamped(startScale, scale, adjustedT);
            yield return new WaitForEndOfFrame();
        }
        while (t < 1f);
    }

    /// <summary>
    /// Shows a SequenceTapper without dimming and yields each frame until its tap clears the flag,
    /// then turns dimming back on for later dialogs.
    /// </summary>
    public IEnumerator WaitForInput()
    {
        _waitingForInput = true;
        DialogManager.modalDimScreen = false;
        var tapper = DialogManager.ShowDialog<SequenceTapper>();
        tapper.onTap += () =>
        {
            _waitingForInput = false;
        };
        while (_waitingForInput)
        {
            yield return new WaitForEndOfFrame();
        }
        DialogManager.modalDimScreen = true;
    }

    /// <summary>
    /// Runs the plain wait as a nested coroutine on this component and calls onComplete after the
    /// tap.
    /// </summary>
    public IEnumerator WaitForInput(Action onComplete)
    {
        yield return StartCoroutine(WaitForInput());
        if (onComplete != null) onComplete();
    }

    /// <summary>
    /// Leaves _templateDisplay in place; only HideTemplate removes it.
    /// </summary>
    public void Reset()
    {
        if (_templateInstance != null)
        {
            Destroy(_templateInstance.gameObject);
            _templateInstance = null;
        }
        _slotsCharacterAliases.Clear();
    }

    public bool running
    {
        get { return _runningCoroutine != null; }
    }

    public void Run(SequenceData data, Action onComplete = null, bool isOverlay = false)
    {
        // Stopping first cancels any earlier run and resets the template, so a controller plays
        // one sequence at a time.
        Stop();
        _runningCoroutine = StartCoroutine(RunPlotPoint(data, onComplete));
    }

    IEnumerator RunPlotPoint(SequenceData data, 
        Action onComplete = null)
    {
        // Actions can't run until something assigns gameController, so the coroutine checks for it
        // each frame.
        yield return new WaitUntil(() => gameController != null);
        int actionIndex = 0;
        while (actionIndex < data.actions.Count)
        {
            var action = data.actions[actionIndex];
            var jumpAction = action as GoToAction;
            // A GoTo whose conditions hold jumps to actionIndex; the minus one makes up for the
            // increment below. Example: actionIndex 3 gives 2, then 3.
            if (jumpAction != null && jumpAction.AreConditionsMet(this))
            {
                actionIndex = jumpAction.actionIndex - 1;
            }
            else
            {
                // Each action's enumerator is stepped by hand and its yields passed up, so waits
                // such as WaitForInput or TransitionShot hold up the whole sequence.
                var iterator = action.Perform(this);
                while (iterator.MoveNext())
                {
                    yield return iterator.Current;
                }
            }
            actionIndex++;
        }
        // The reset and the cleared handle come before onComplete, so a callback that starts a new
        // run finds a reset controller.
        Reset();
        _runningCoroutine = null;
        if (onComplete == null) yield break;
        onComplete();
    }

    public void Stop()
    {
        if (_runningCoroutine != null)
        {
            StopCoroutine(_runningCoroutine);
        }
        Reset();
    }

    public IGameControllerDelegateInterface gameController { get; set; }

    public event Func<bool> onGameStart;
    public event Func<bool> onPreLoss;
    public event Func<bool> onWin;
    public event Func<bool> onDragonHatchSequenceStart;
    public event Func<bool> onDragonHatchSequenceEnd;
    public event Func<bool> onDragonTakeoffSequenceStart;
    public event Func<bool> onDragonTakeoffSequenceEnd;
    public event Func<bool> onPlayerTurnStart;
    public event Func<bool> onObjectiveComplete;
    public event Func<bool> onNoMatches;

    /// <summary>
    /// Each Handle method reports that normal flow should continue when no one subscribes. With
    /// several subscribers, the multicast Func returns only the last subscriber's result.
    /// </summary>
    public void HandleWillShowEggSequence(out bool shouldContinueNormalFlow)
    {
        shouldContinueNormalFlow = true;
        if (onDragonHatchSequenceStart != null)
        {
            shouldContinueNormalFlow = onDragonHatchSequenceStart();   
        }
    }

    public void HandleFinishedEggSequence(out bool shouldContinueNormalFlow)
    {
        shouldContinueNormalFlow = true;
        if (onDragonHatchSequenceEnd != null)
        {
            shouldContinueNormalFlow = onDragonHatchSequenceEnd();
        }
    }

    public void HandleWillShowDragonTakeoffSequence(out bool shouldContinueNormalFlow)
    {
        shouldContinueNormalFlow = true;
        if (onDragonTakeoffSequenceStart != null)
        {
            shouldContinueNormalFlow = onDragonTakeoffSequenceStart();
        }
    }

    public void HandleFinishedDragonTakeoffSequence(out bool shouldContinueNormalFlow)
    {
        shouldContinueNormalFlow = true;
        if (onDragonTakeoffSequenceEnd != null)
        {
            shouldContinueNormalFlow = onDragonTakeoffSequenceEnd();
        }
    }

    public void HandleWillStartGame(out bool shouldContinueNormalFlow)
    {
        shouldContinueNormalFlow = true;
        if (onGameStart != null)
        {
            shouldContinueNormalFlow = onGameStart();
        }
    }

    public void HandleWonGame(out bool shouldContinueNormalFlow)
    {
        shouldContinueNormalFlow = true;
        if (onWin != null)
        {
            shouldContinueNormalFlow = onWin();
        }
    }

    public void HandlePreLostGame(out bool shouldContinueNormalFlow)
    {
        shouldContinueNormalFlow = true;
        if (onPreLoss != null)
        {
            shouldContinueNormalFlow = onPreLoss();
        }
    }

    public void HandleNoMatches(out bool shouldContinueNormalFlow)
    {
        shouldContinueNormalFlow = true;
        if (onNoMatches != null)
        {
            shouldContinueNormalFlow = onNoMatches();
        }
    }

    /// <summary>
    /// This method and the next have no flow to block, so subscriber results are discarded.
    /// </summary>
    public void HandlePlayerTurnStart()
    {
        if (onPlayerTurnStart != null)
        {
            onPlayerTurnStart();
        }
    }

    public void HandleObjectiveComplete()
    {
        if (onObjectiveComplete != null)
        {
            onObjectiveComplete();
        }
    }
}
