/*
 * Dialog component that raises onTap when tapped, then destroys its own GameObject.
 */
using SoltaVex.Core;
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class SequenceTapper : MonoBehaviour
{
    public event Action onTap;

    public void HandleTap()
    {
        onTap();
        Destroy(gameObject);
    }
}
