/*
 * A do-nothing implementation of the game controller delegate. Every hook with an out flag sets
 * shouldContinueNormalFlow to true and does nothing else, and the two hooks without one are empty.
 * It stores the controller reference it is given but never reads it.
 */
using UnityEngine;

public class DummyGameControllerDelegate : IGameControllerDelegate
{
    private IGameControllerDelegateInterface _gameController;
    /// <summary>
    /// Plain backing-field property required by the interface; nothing in this class uses the
    /// stored controller.
    /// </summary>
    public IGameControllerDelegateInterface gameController
    {
        get { return _gameController; }
        set { _gameController = value; }
    }

    /// <summary>
    /// C# requires an out parameter to be assigned before returning, so each hook sets the flag
    /// even though it has no other work; true is the value the flag's name gives to carrying on
    /// normally.
    /// </summary>
    public void HandlePreLostGame(out bool shouldContinueNormalFlow) { shouldContinueNormalFlow = true; }
    public void HandleWillShowEggSequence(out bool shouldContinueNormalFlow) { shouldContinueNormalFlow = true; }
    public void HandleFinishedEggSequence(out bool shouldContinueNormalFlow) { shouldContinueNormalFlow = true; }
    public void HandleWillShowDragonTakeoffSequence(out bool shouldContinueNormalFlow) { shouldContinueNormalFlow = true; }
    public void HandleFinishedDragonTakeoffSequence(out bool shouldContinueNormalFlow) { shouldContinueNormalFlow = true; }
    public void HandleWillStartGame(out bool shouldContinueNormalFlow) { shouldContinueNormalFlow = true; }
    public void HandleWonGame(out bool shouldContinueNormalFlow) { shouldContinueNormalFlow = true; }
    public void HandleWillStartPlayerSelection(out bool shouldContinueNormalFlow) { shouldContinueNormalFlow = true; }
    public void HandleFinishedPlayerSelection(out bool shouldContinueNormalFlow) { shouldContinueNormalFlow = true; }
    public void HandleWillStartBoardPhases(out bool shouldContinueNormalFlow) { shouldContinueNormalFlow = true; }
    public void HandleWillStartBoardPhase(BoardPhase phase, out bool shouldContinueNormalFlow) { shouldContinueNormalFlow = true; }
    public void HandleFinishedBoardPhases(out bool shouldContinueNormalFlow) { shouldContinueNormalFlow = true; }
    public void HandleNoMatches(out bool shouldContinueNormalFlow) { shouldContinueNormalFlow = true; }
    /// <summary>
    /// These two hooks return nothing and take no flag, so their bodies are empty.
    /// </summary>
    public void HandlePlayerTurnStart() {}
    public void HandleObjectiveComplete() {}
}
