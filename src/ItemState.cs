/*
 * Immutable pair of an item action and the board space it targets, set in the constructor and
 * exposed through read-only getters.
 */
using UnityEngine;

public class ItemState
{
    private ItemAction _action;
    private BoardSpace _destination;

    public ItemState( ItemAction action, BoardSpace destination )
    {
        _action = action;
        _destination = destination;
    }

    public ItemAction action
    {
        get { return _action; }
    }

    public BoardSpace destination
    {
        get { return _destination; }
    }
}
