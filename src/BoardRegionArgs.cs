/*
 * Event arguments that carry a list of board positions; the constructor keeps the caller's list
 * reference rather than a copy.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BoardRegionArgs : EventArgs
{
    private List<BoardPosition> _positions = new List<BoardPosition>();
    public List<BoardPosition> positions {
        get { return _positions; }
    }

    public BoardRegionArgs(List<BoardPosition> positions) {
        _positions = positions;
    }
}
