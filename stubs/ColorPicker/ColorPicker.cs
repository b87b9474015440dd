// Stand-in for the HSV Color Picker for Unity (ColorPicker): holds the picked colour and tells its listeners each time it changes.
using System;
using UnityEngine;
using UnityEngine.Events;

public class ColorPicker : MonoBehaviour
{
    private Color _color;

    public ColorChangedEvent onValueChanged = new ColorChangedEvent();

    public Color CurrentColor
    {
        get { return _color; }
        set
        {
            if (_color == value) return;
            _color = value;
            onValueChanged.Invoke(_color);
        }
    }
}

[Serializable]
public class ColorChangedEvent : UnityEvent<Color>
{
}
