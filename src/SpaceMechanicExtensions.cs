/*
 * Classifies board mechanic types by four yes/no traits: destructible, has durability, blocks
 * selection and needs gems. Each switch lists only the types with the non-default answer, so any
 * type not named, such as MakeItem, gets the default.
 */
using UnityEngine;

public static class SpaceMechanicExtensions
{
    public static bool CanBeDestroyed(this MechanicType type)
    {
        // Any type not listed here, including any added to the enum later, counts as destructible.
        switch(type)
        {
            case MechanicType.Catcher:
            case MechanicType.Collector:
            case MechanicType.Hoarder:
            case MechanicType.Spacer:
                return false;

            default:
                return true;
        }
    }

    public static bool HasDurability(this MechanicType type)
    {
        switch(type)
        {
            case MechanicType.Breakable:
            case MechanicType.Blocker:
            case MechanicType.Clearable:
                return true;

            default:
                return false;
        }
    }

    /// <summary>
    /// Among the durable types, Clearable is the only one that does not block selection; Breakable
    /// and Blocker do.
    /// </summary>
    public static bool IsSelectionBlocking(this MechanicType type)
    {
        switch(type)
        {
            case MechanicType.Breakable:
            case MechanicType.Catcher:
            case MechanicType.Collector:
            case MechanicType.Hoarder:
            case MechanicType.Spacer:
            case MechanicType.Blocker:
                return true;

            default:
                return false;
        }
    }

    /// <summary>
    /// These are the indestructible types from CanBeDestroyed except Spacer.
    /// </summary>
    public static bool RequiresGems(this MechanicType type)
    {
        switch(type)
        {
            case MechanicType.Catcher:
            case MechanicType.Collector:
            case MechanicType.Hoarder:
                return true;

            default:
                return false;
        }
    }
}
