/*
 * Reports whether a game state blocks item selection: only PlayersTurn allows it, and every other
 * state blocks.
 */
using UnityEngine;

public static class GameStateExtensions
{
    public static bool IsSelectionBlocking(this GameState state)
    {
        switch (state)
        {
            case GameState.PlayersTurn:
                return false;

            default:
                return true;
        }
    }

}
