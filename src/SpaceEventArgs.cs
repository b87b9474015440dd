using UnityEngine;

/// <summary>
/// Object used when raising an event pertaining to a space.
/// </summary>
public class SpaceEventArgs : System.EventArgs
{
    /// <summary>
    /// Carries the space an event is about, such as the drag source on a drop.
    /// </summary>
    public SpaceEventArgs(EditorBoardSpace space)				{ this.space = space; }

    public EditorBoardSpace     space       { get; private set; }

}
