/*
 * Raycasts a synthetic pointer event at a screen position through every raycaster the event system
 * knows and returns the hits in a new list on each call, so callers can inspect what lies under a
 * touch.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public static class EventSystemExtensions
{
    public static System.Collections.Generic.List<RaycastResult> GetObjectsUnderneath( this EventSystem eventSystem, int touchID, Vector2 screenPos )
    {
        var eventDataCurrentPosition = new PointerEventData( eventSystem )
        {
            pointerId = touchID,
            position = screenPos
        };
        var results = new List<RaycastResult>();
        eventSystem.RaycastAll( eventDataCurrentPosition, results );
        return results;
    }
}
