using UnityEngine;

/// <summary>
/// Relays the animation events of the Animator on this object to code listeners. A clip's event
/// calls ReceiveEvent with its string parameter as the message (e.g. "swap_out", "destroy").
/// </summary>
public class AnimEventHandler : MonoBehaviour
{
    public event EventHandler<Animator, AnimEventArgs> onEventReceived;

    public void ReceiveEvent(string msg)
    {
        if (onEventReceived != null)
            onEventReceived(GetComponent<Animator>(), new AnimEventArgs(msg));
    }
}
