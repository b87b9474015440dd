/*
 * Declares the contracts between the game controller and the code that steers it. An
 * IGameControllerDelegate receives flow notifications and holds an
 * IGameControllerDelegateInterface, through which it drives the board, HUD, tutorial text and
 * scene changes. ISequenceDelegate adds events for the same moments, plus calls that stage
 * animated sequences from templates, shots, characters and dialogue. Smaller interfaces cover
 * back-button handling, time-based updates and weighted deck entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SoltaVex.Hatched.Features.Sequences.Actions;

/// <summary>
/// TArgs must derive from EventArgs, and handlers receive a strongly typed sender instead of
/// object.
/// </summary>
public delegate void EventHandler<TSender, TArgs>(TSender sender, TArgs e) where TArgs : EventArgs;

public interface IBackButtonReceiver
{
    void OnBackButtonPressed();
}

internal interface IBoard
{
    void SetText(string str);
    string GetText();
}

public interface ISceneLauncher
{
    void OnGameLaunched();
}

public interface IPersistOverTime
{
    double lastUpdateTime { get; set; }
    void UpdateTime(double timeDelta);
}

public interface IWeightedDeckEntry
{
    int weight { get; set; }
    void Copy(IWeightedDeckEntry entry);
}

public interface IGameControllerDelegate
{
    IGameControllerDelegateInterface gameController { get; set; }
    /// <summary>
    /// Each method with an out flag must assign shouldContinueNormalFlow on every path, as C#
    /// requires for out parameters. HandlePlayerTurnStart and HandleObjectiveComplete return no
    /// flag.
    /// </summary>
    void HandleWillShowEggSequence(out bool shouldContinueNormalFlow);
    void HandleFinishedEggSequence(out bool shouldContinueNormalFlow);
    void HandleWillShowDragonTakeoffSequence(out bool shouldContinueNormalFlow);
    void HandleFinishedDragonTakeoffSequence(out bool shouldContinueNormalFlow);
    void HandleWillStartGame(out bool shouldContinueNormalFlow);
    void HandleWonGame(out bool shouldContinueNormalFlow);
    void HandlePreLostGame(out bool shouldContinueNormalFlow);
    void HandleNoMatches(out bool shouldContinueNormalFlow);
    void HandlePlayerTurnStart();
    void HandleObjectiveComplete();
}

public interface IGameControllerDelegateInterface
{
    bool AreWinConditionsMet();
    void BlackoutBoard(BlackoutBoard settings);
    void BlockBoardInput(bool block);
    /// <summary>
    /// The ForceTap methods return IEnumerator, so a caller can step through them across frames,
    /// for example as Unity coroutines.
    /// </summary>
    IEnumerator ForceTapOnSpace(int maskRegionIndex, GameObject cursorPrefab);
    IEnumerator ForceTapOnUI(GameUITapTarget uiTarget, GameObject cursorPrefab);
    void ChangeGameHUDLayer(MoveGameHUDElement layerAction);
    void ControlGemFeedback(bool enable, bool reset = false);
    void ControlPowerupDisplays(PowerupDisplayControl action);
    void ClearAllFTUEText();
    bool DetectMatch(DetectMatch settings);
    void FTUEText(FTUEText settings);
    void ShowEggSequence();
    void ShowDragonTakeoffSequence();
    void ReturnToWorldScreen(bool finishLevel);
    void ReturnToHomeScreen(bool finishLevel);
    void HighlightItems(IEnumerable<BoardItem> boardItems);
    void StartPlayerTurn();
    void ToggleGemLegend(bool shouldOpen, bool shouldLock);
    void SetInterfaceElementsVisibility(GameInterfaceElements elements);
    void Pause();
    void Unpause();
}

public interface ISequenceDelegate : IGameControllerDelegate
{
    /// <summary>
    /// These events are Func&lt;bool&gt;. Invoking one that has several subscribers returns only
    /// the last subscriber's result.
    /// </summary>
    event Func<bool> onGameStart;
    event Func<bool> onPreLoss;
    event Func<bool> onWin;
    event Func<bool> onDragonHatchSequenceStart;
    event Func<bool> onDragonHatchSequenceEnd;
    event Func<bool> onDragonTakeoffSequenceStart;
    event Func<bool> onDragonTakeoffSequenceEnd;
    event Func<bool> onPlayerTurnStart;
    event Func<bool> onObjectiveComplete;
    event Func<bool> onNoMatches;
    GameObject LookupTemplateRoot();
    GameObject LookupShot(string name);
    GameObject LookupCharacterRoot(string characterName);
    void SetTemplate(GameObject templatePrefab);
    void HideTemplate();
    void SetUpSlot(string slotName, string characterName, GameObject gameObject, bool flip);
    void PlayAnimation(SequenceAnimation animation);
    /// <summary>
    /// WaitForAnimation, WaitForInput and TransitionShot return IEnumerator for stepwise waiting,
    /// unlike the void Play, Stop and Skip calls.
    /// </summary>
    IEnumerator WaitForAnimation(SequenceAnimation animation);
    void StopAnimation(SequenceAnimation animation);
    void SkipAllAnimations();
    void ShowCharacterBubble(string characterName, bool show);
    void SetDialogueText(string characterName, string text);
    IEnumerator WaitForInput();
    IEnumerator TransitionShot(string shot, ShotTransition transition, float transitionTime, AnimationCurve customCurve);
}
