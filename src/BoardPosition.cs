using UnityEngine;

/// <summary>
/// Lets Unity serialize col and row along with the object holding this.
/// </summary>
[System.Serializable]
public class BoardPosition
{

    // Variables
    public int col;
    public int row;

    // Constructors
    public BoardPosition()
    {
    }
    public BoardPosition(int col, int row)
    {
        this.col = col;
        this.row = row;
    }

    // Returns a new object matching this one.
    public BoardPosition Clone()
    {
        return new BoardPosition(col, row);
    }

    // Returns a new object offset from this one.
    // Offsetting will move a position col moves to the right and row moves down, relative to the board
    public BoardPosition Clone(int colOffset, int rowOffset)
    {
        // Offsets may be negative, and the result is not checked against the board's bounds.
        return new BoardPosition(col + colOffset, row + rowOffset);
    }

    // Returns the direction from the object to an adjacent position.
    // IE pos==0:3 -> adjacentPos==1:3 -> return Direction.Right
    // IE pos==0:3 -> adjacentPos==0:2 -> return Direction.Up 
    public Direction DirectionToAdjacent(BoardPosition pos)
    {
        // Return error if the position is not adjacent.
        if (this.DistanceTo(pos) != 1)
        {
            // Diagonal neighbours count as 2 steps, e.g. 0:3 to 1:2, so they land here too.
            throw new System.Exception("Could not get DirectionToAdjacent BoardPosition" + pos + " as it was not adjacent.");
        }

        // The following checks are only correct if the position is adjacent, which we have checked above.
        if (pos.col > col)
        {
            return Direction.Right;
        }
        else if (pos.col < col)
        {
            return Direction.Left;
        }
        else if (pos.row > row)
        {
            // Rows count downward, so a larger row lies below this one.
            return Direction.Down;
        }
        else if (pos.row < row)
        {
            return Direction.Up;
        }
        else
        {
            return Direction.Error;
        }
    }

    // Returns the number of steps from this position to another one.
    public int DistanceTo(BoardPosition pos)
    {
        // We're just counting tiles here, like counting steps in a city.
        // We treat any direction as a step of 1.
        return System.Math.Abs(pos.col - col) + System.Math.Abs(pos.row - row);
    }

    // Checks if this BoardPosition has the same col and row as another BoardPosition. Returns true if it is the same.
    public override bool Equals(object obj)
    {
        if (obj is BoardPosition)
        {
            // The cast gives the argument the static type BoardPosition, so this calls the typed
            // overload below rather than recursing into this method.
            return this.Equals(obj as BoardPosition);
        }
        else
        {
            return false;
        }
    }
    public bool Equals(BoardPosition pos)
    {
        return pos.col == this.col && pos.row == this.row;
    }

    // Returns a debug string.
    public override string ToString()
    {
        return "{" + col + ", " + row + "}";
    }
}
