/*
 * Maps each of the eight directions, four straight and four diagonal, to its opposite; any other
 * value is logged as an error and returns Direction.Error.
 */
using UnityEngine;

public static class DirectionExtensions
{
    public static Direction Reverse(this Direction dir)
    {
        switch (dir)
        {
            case Direction.Right:
                return Direction.Left;
            case Direction.Up:
                return Direction.Down;
            case Direction.Left:
                return Direction.Right;
            case Direction.Down:
                return Direction.Up;
            // A diagonal reverses to the diagonal pointing the other way, so right-up becomes
            // left-down and up-left becomes down-right.
            case Direction.DiagRightUp:
                return Direction.DiagLeftDown;
            case Direction.DiagUpLeft:
                return Direction.DiagDownRight;
            case Direction.DiagLeftDown:
                return Direction.DiagRightUp;
            case Direction.DiagDownRight:
                return Direction.DiagUpLeft;
            default:
                Debug.LogError("Cannot Reverse() Direction: " + dir);
                return Direction.Error;
        }
    }
}
