using System;

/// <summary>
/// The message of an animation event: the string parameter the clip's event was given.
/// </summary>
public class AnimEventArgs : EventArgs
{
    private string _msg;
    public string msg {
        get { return _msg; }
    }

    public AnimEventArgs(string msg) {
        _msg = msg;
    }
}
